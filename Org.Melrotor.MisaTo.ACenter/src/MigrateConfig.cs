namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// Converts the old per-user settings <see cref="Org.Melrotor.MisaTo.ACenter.Properties.Settings"/>
    /// (upgraded, or copied from a V1 installation) into the new global configuration.
    /// </summary>
    public class MigrateConfig
    {
        public static void migrate(GlobalConfig gc)
        {
            Org.Melrotor.MisaTo.ACenter.Properties.Settings s = Org.Melrotor.MisaTo.ACenter.Properties.Settings.Default;

            // An old language choice is kept; with none, the default "auto" stays.
            if (!Utils.isEmpty(s.selLanguage))
            {
                gc.language = s.selLanguage.ToLower();
            }
        }
    }
}
