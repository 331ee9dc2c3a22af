// Stand-in for a theme plug-in of the suite (theme plug-ins are another product). It is a plug-in
// of type 8 with no page of its own: it hands the host an image, a URL, a news title and two news
// items, and, when the files exist beside it, the theme's global and sign configurations
// (theme/global.xml, theme/sign.xml).
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.PluginBase;
using Org.Melrotor.MisaTo.PluginBase.Delegates;

namespace ThemePlugin
{
    public class PluginConnect : Org.Melrotor.MisaTo.PluginBase.PluginConnect
    {
        public const string ProductCode = "THEME-STANDIN-1";

        public PluginConnect()
        {
            type = 8;
        }

        public static Org.Melrotor.MisaTo.PluginBase.PluginConnect getInstance()
        {
            return new PluginConnect();
        }

        public override void initializePlugin(Control reference) { }
        public override Control getMainForm(Form f) { return null; }
        public override ButtonInfo getButton() { return null; }
        public override Control getMenu() { return null; }
        public override string getTitle() { return "Theme"; }
        public override string getPluginName() { return "theme"; }

        private static string themeFile(string name)
        {
            string file = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(PluginConnect).Assembly.Location), "theme"), name);
            return File.Exists(file) ? file : null;
        }

        /// <summary>
        /// The theme's picture (85x100, the size of the news panel's image): a blue field with the
        /// word "Theme".
        /// </summary>
        private static Image getImage()
        {
            Bitmap b = new Bitmap(85, 100);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.FromArgb(9, 90, 187));
                g.DrawString("Theme", new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold), Brushes.White, 10, 40);
            }
            return b;
        }

        private static List<Dictionary<string, string>> getNews()
        {
            return new List<Dictionary<string, string>>
            {
                new Dictionary<string, string> { { "title", "Welcome to the theme news" }, { "url", "http://127.0.0.1:8080/news/1" }, { "date", "01/06/2024" } },
                new Dictionary<string, string> { { "title", "The theme brings its own settings" }, { "url", "http://127.0.0.1:8080/news/2" }, { "date", "15/06/2024" } }
            };
        }

        public override object getProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "getImage":
                    return (Func<Image>)getImage;
                case "getUrl":
                    return (Func<string>)(() => "http://127.0.0.1:8080/");
                case "getNewsTitle":
                    return (Func<string>)(() => "Theme news");
                case "getNews":
                    return (Func<List<Dictionary<string, string>>>)getNews;
                case "getProductCode":
                    return (Func<string>)(() => ProductCode);
                case "getConfigGlobal":
                    return themeFile("global.xml");
                case "getConfigSign":
                    return themeFile("sign.xml");
                default:
                    return null;
            }
        }
    }
}
