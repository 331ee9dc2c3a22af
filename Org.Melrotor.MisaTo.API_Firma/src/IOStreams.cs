using System;
using System.Collections.Generic;
using System.IO;

namespace Org.Melrotor.MisaTo.API_Firma
{
    /// <summary>
    /// Named output streams of one operation ("outfile", "signfile", ...). A name is registered with
    /// its path (opened later by Open) or with a stream already open. EraseAllOpen closes every stream
    /// still open and deletes its file, so a failed operation leaves no partial output behind.
    /// </summary>
    public class IOStreams
    {
        private class Entry
        {
            public string path;
            public Stream stream;
        }

        private Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        public void Add(string name, string path)
        {
            entries[name] = new Entry { path = path };
        }

        public void Add(string name, Stream stream)
        {
            entries[name] = new Entry { stream = stream };
        }

        public void Add(string name, Stream stream, string path)
        {
            entries[name] = new Entry { path = path, stream = stream };
        }

        public bool Exists(string name)
        {
            return entries.ContainsKey(name);
        }

        /// <summary>
        /// A stream closed by its user (not through Close) no longer counts as open.
        /// </summary>
        public bool isOpen(string name)
        {
            Entry e;
            return entries.TryGetValue(name, out e) && isOpen(e);
        }

        private static bool isOpen(Entry e)
        {
            return e.stream != null && (e.stream.CanWrite || e.stream.CanRead);
        }

        public Stream GetStream(string name)
        {
            Entry e;
            return entries.TryGetValue(name, out e) ? e.stream : null;
        }

        /// <summary>
        /// Opens the registered path for writing; the folder is created when missing.
        /// </summary>
        public Stream Open(string name, FileMode mode)
        {
            Entry e;
            if (!entries.TryGetValue(name, out e) || e.path == null)
            {
                throw new IOException("No output file registered as " + name);
            }
            if (isOpen(e))
            {
                e.stream.Close();
            }
            string dir = Path.GetDirectoryName(e.path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            e.stream = new FileStream(e.path, mode, FileAccess.Write);
            return e.stream;
        }

        /// <summary>
        /// Closes the stream if it is still open; closing twice does nothing.
        /// </summary>
        public void Close(string name)
        {
            Entry e;
            if (entries.TryGetValue(name, out e) && isOpen(e))
            {
                e.stream.Close();
            }
        }

        public void CloseAll()
        {
            foreach (string name in entries.Keys)
            {
                Close(name);
            }
        }

        /// <summary>
        /// Forgets the name; its stream and file are left as they are.
        /// </summary>
        public void Remove(string name)
        {
            entries.Remove(name);
        }

        /// <summary>
        /// Closes the streams still open and deletes their files; closed outputs are kept.
        /// </summary>
        public void EraseAllOpen()
        {
            List<string> erase = new List<string>();
            foreach (Entry e in entries.Values)
            {
                if (!isOpen(e))
                {
                    continue;
                }
                try
                {
                    e.stream.Close();
                }
                catch (Exception)
                {
                }
                if (e.path != null)
                {
                    erase.Add(e.path);
                }
            }
            foreach (string path in erase)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
