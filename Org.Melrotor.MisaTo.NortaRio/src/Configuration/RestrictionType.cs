namespace Org.Melrotor.MisaTo.NortaRio.Configuration
{
	/// <summary>
	/// Levels at which a setting can be restricted. Values are spaced in steps of ten, rising from
	/// NONE to HIDDEN.
	/// </summary>
	public enum RestrictionType
	{
		NONE = 0,
		DEFAULT = 10,
		LOCK = 20,
		HIDDEN = 30,
		// Names the callers use for these levels: a theme first applied brings its defaults and
		// locks, every later start forces only the locks.
		THEME_RESTRICTION = DEFAULT,
		ARCHIVE_RESTRICTION = LOCK,
		PROTECTED = LOCK,
		fixedAdministration = LOCK
	}
}
