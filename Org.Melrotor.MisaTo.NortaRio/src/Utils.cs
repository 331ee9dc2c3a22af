using System;
using System.IO;
using System.Text;

namespace Org.Melrotor.MisaTo.NortaRio
{
    /// <summary>
    /// Small helpers shared by every part of the suite.
    /// </summary>
    public static class Utils
    {
        public delegate void Proc<T>(T arg);

        public static bool isEmpty(string st)
        {
            return st == null || st.Trim().Length == 0;
        }

        /// <summary>
        /// Closes the stream if there is one, ignoring any error.
        /// </summary>
        public static void tryClose(Stream stream)
        {
            try
            {
                if (stream != null)
                    stream.Close();
            }
            catch { }
        }

        /// <summary>
        /// Upper-case hexadecimal, two digits a byte.
        /// </summary>
        public static string ToHex(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
