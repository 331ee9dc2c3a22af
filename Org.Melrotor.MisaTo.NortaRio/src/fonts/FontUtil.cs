using System;
using System.Collections.Generic;
using System.IO;

namespace Org.Melrotor.MisaTo.NortaRio.fonts
{
    /// <summary>
    /// Chooses a TrueType font present on this machine for the text of a visible signature, and
    /// the encoding to embed it with.
    /// </summary>
    public class FontUtil
    {
        private static readonly string[] defaultFonts = { "arial.ttf", "DejaVuSans.ttf", "LiberationSans-Regular.ttf", "FreeSans.ttf" };
        private static readonly string[] extendedFonts = { "arialuni.ttf", "DejaVuSans.ttf", "FreeSans.ttf", "NotoSans-Regular.ttf" };

        private readonly string fontPath;
        private readonly bool extended;

        private FontUtil(string fontPath, bool extended)
        {
            this.fontPath = fontPath;
            this.extended = extended;
        }

        /// <summary>
        /// The first of the known fonts found among the machine's fonts; the path is null when
        /// none is there.
        /// </summary>
        public static FontUtil getFontDefaultPath(bool extended)
        {
            List<string> folders = new List<string>();
            string sysFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (!string.IsNullOrEmpty(sysFonts)) folders.Add(sysFonts);
            folders.Add("/usr/share/fonts");
            folders.Add("/usr/local/share/fonts");
            foreach (string name in extended ? extendedFonts : defaultFonts)
            {
                foreach (string folder in folders)
                {
                    if (!Directory.Exists(folder)) continue;
                    string[] found = Directory.GetFiles(folder, name, SearchOption.AllDirectories);
                    if (found.Length > 0)
                        return new FontUtil(found[0], extended);
                }
            }
            return new FontUtil(null, extended);
        }

        /// <summary>
        /// True when the text has a character outside the Latin-1 range of the default font.
        /// </summary>
        public static bool getTextRequireExtendedFont(string text)
        {
            if (text == null) return false;
            foreach (char c in text)
                if (c > 0xFF) return true;
            return false;
        }

        public string getFontPath()
        {
            return fontPath;
        }

        public string getCodePage()
        {
            return extended ? "Identity-H" : "Cp1252";
        }
    }
}
