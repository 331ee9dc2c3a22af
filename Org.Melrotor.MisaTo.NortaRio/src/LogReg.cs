/*
 * Appends UTF-8 text lines to a log file that stays open across calls in a static FileStream. The
 * path comes from a getter delegate registered by the host application. A setter delegate stores
 * the default path, in the user's Personal folder, when the getter returns empty; with no getter
 * the default path is used directly. Turning active off closes the open file, and the next Log
 * call reopens it from the current path, which is how a path change takes effect. Errors while
 * opening or writing are swallowed.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public static class LogReg
    {
        private static Boolean logIsActive = true;

        public delegate string getPathDelegate();
        public delegate void setPathDelegate(string path);

        private static getPathDelegate _getPath = null;
        private static setPathDelegate _setPath = null;

        public static void set_getPathDelegate(getPathDelegate callback)
        {
            _getPath = callback;
        }
         public static void set_setPathDelegate(setPathDelegate callback)
        {
            _setPath = callback;
        }
         
        private static Boolean logIsOpened = false;
        private static FileStream logFile = null;

        private static UTF8Encoding encoder = new UTF8Encoding();

        public static string getDefaultPath()
        {
            //Retrieves this user's \Personal directory.
            String docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            char s = System.IO.Path.DirectorySeparatorChar;
            return docs + s + "MisaTo.log";
        }
        
        private static string getPath()
        {

            if (_getPath == null)
                return getDefaultPath();

            // When the getter returns empty and a setter exists, the default path is stored
            // through the setter and then read back through the getter.
            if (Utils.isEmpty(_getPath()) && _setPath!=null)
                _setPath(getDefaultPath());

            return _getPath();
        }

        public static string path
        {
            get
            {
                return getPath();
            }
            set
            {
                // Toggling active off and on closes the current file, so the next Log call opens
                // the new path. The setter is then called again in every case, and with no setter
                // registered nothing is stored.
                if (!value.Equals(getPath()) && active)
                {
                    active = false;
                    if (_setPath != null)
                        _setPath(value);
                    active = true;
                }
                if (_setPath != null)
                    _setPath(value);
            }
        }

        public static Boolean active
        {
            get
            {
                return logIsActive;
            }
            set
            {
                // The file is closed only when active switches from on to off while the file is
                // open.
                if (logIsActive == true && value == false && logIsOpened == true)
                {
                    logFile.Close();
                    logFile = null;
                    logIsOpened = false;
                }
                logIsActive = value;
            }
        }

        public static void Log(String data)
        {
            if (logIsActive == false)
                return;
            if (Utils.isEmpty(getPath()))
                return;
            try
            {
                // The file opens lazily on the first write after startup or after a close. An
                // existing file is opened in Append mode; otherwise it is created with CreateNew.
                if (logFile == null || logIsOpened == false) {
                    if (File.Exists(getPath())){
                        logFile = new FileStream(getPath(), FileMode.Append);
                    }else{
                        logFile = new FileStream(getPath(), FileMode.CreateNew);
                    }
                    logIsOpened = true;
                }
                // Each entry ends with CRLF and is flushed after each write rather than buffered
                // until close.
                Byte[] escribir = encoder.GetBytes(data + "\r\n");
                logFile.Write(escribir, 0, escribir.Length);
                logFile.Flush();
            }
            catch (Exception e)
            {
                String a = e.Message.ToString();
            }
        }

        /// <summary>
        /// The message and the stack trace are written as two separate entries. An exception that
        /// was never thrown has a null StackTrace, which logs as an empty line.
        /// </summary>
        public static void Log(Exception e)
        {
            LogReg.Log(e.Message);
            LogReg.Log(e.StackTrace);
        }

    }
}
