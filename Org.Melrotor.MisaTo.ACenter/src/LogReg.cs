/*
 * Appends UTF-8 text lines to a log file whose path is kept in the program's global config and
 * defaults to MisaTo.log in the user's Personal folder. The stream is opened on the first Log call
 * and kept in static fields. Turning active off closes it, and changing the path while active
 * closes it too, so the next Log opens the new file.
 */
using System;
using System.IO;
using Org.Melrotor.MisaTo.NortaRio;
using System.Text;

namespace Org.Melrotor.MisaTo.ACenter {

    internal static class LogReg {

        private static bool logIsActive = true;
        private static bool logIsOpened = false;
        private static FileStream logFile = null;
        private static UTF8Encoding encoder = new UTF8Encoding();

        public static string getDefaultPath() {
            return
                Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                Path.DirectorySeparatorChar + "MisaTo.log";
        }

        /// <summary>
        /// Fills in the default when the configured path is empty, so even reading the path can
        /// change the config.
        /// </summary>
        private static string getPath() {
            if (Utils.isEmpty(Program.settings.gconfig.PathLOG)) {
                Program.settings.gconfig.PathLOG = getDefaultPath();
            }
            return Program.settings.gconfig.PathLOG;
        }

        public static string path {
            get {
                return getPath();
            }
            set {
                // Briefly toggling active closes any open stream on the old path; the next Log
                // reopens at the new one.
                if ( !value.Equals(getPath())  && active ) {
                    active = false;
                    Program.settings.gconfig.PathLOG = value;
                    active = true;
                } else {
                    Program.settings.gconfig.PathLOG = value;
                }
            }
        }

        public static bool active {
            get {
                return logIsActive;
            }
            set {
                // Closes only on a true-to-false change while a stream is open.
                if (logIsActive && !value && logIsOpened) {
                    logFile.Close();
                    logFile = null;
                    logIsOpened = false;
                }
                logIsActive = value;
            }
        }

        public static void Log(String data) {
            if (!logIsActive) return;
            if (Utils.isEmpty(getPath())) return;
    
            // Any failure in creating folders, opening or writing is caught and dropped, so Log
            // never throws to its caller.
            try {
                if (logFile == null || !logIsOpened) {
                    if (!Directory.Exists(Directory.GetParent(getPath()).ToString()) )
                        CryptoUtils.createRecursiveFolder(
                                Directory.GetParent(getPath()).ToString());

                    if (File.Exists(getPath())) {
                        logFile = new FileStream(getPath(), FileMode.Append);
                    } else {
                        logFile = new FileStream(getPath(), FileMode.CreateNew);
                    }
                    logIsOpened = true;
                }
                byte[] bytes = encoder.GetBytes(data + "\r\n");
                logFile.Write(bytes, 0, bytes.Length);
                // Flushing after each line puts every entry on disk straight away.
                logFile.Flush();
            } catch (Exception e) {
                e.Message.ToString();
            }
        }
    }
} // .ACenter
