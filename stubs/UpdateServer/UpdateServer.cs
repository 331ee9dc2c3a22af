// Stand-in for the update server of the updater (003 Actualizador), which can't be had.
// It listens on 127.0.0.1 only and is reached as the updater's HTTP proxy (the proxy setting of
// NortaRio's ConnectionConfig), so it receives the absolute URL of the code's own host.
//   GET .../downloads.php?id=<code>  ->  {"files":[{"name","downloadURL","SHA1","size"}...],"command","params"}
//       listing every file of the served folder, with the SHA-1 and size of the file as it is on disk;
//       a file <name>.sha1 beside a file publishes that checksum instead (as a stale checksum file would).
//   GET .../files/<name>             ->  the file, honouring "Range: bytes=from-to" (206).
// Usage: mono UpdateServer.exe <port> <folder> <command> [<params>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace UpdateServer
{
    public class Server
    {
        private readonly TcpListener listener;
        private readonly string folder;
        private readonly string command;
        private readonly string parameters;

        public Server(int port, string folder, string command, string parameters)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.folder = Path.GetFullPath(folder);
            this.command = command;
            this.parameters = parameters;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() => {
                try {
                    while (true) {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Handle(client)) { IsBackground = true }.Start();
                    }
                } catch (SocketException) {
                    // parado
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream()) {
                try {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    string host = "127.0.0.1:" + Port, range = null, line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine())) {
                        int colon = line.IndexOf(':');
                        if (colon < 0) continue;
                        string header = line.Substring(0, colon).Trim().ToLowerInvariant();
                        if (header == "host") host = line.Substring(colon + 1).Trim();
                        if (header == "range") range = line.Substring(colon + 1).Trim();
                    }
                    if (request.Length < 2 || request[0] != "GET") {
                        Send(stream, "405 Method Not Allowed", null, null);
                        return;
                    }
                    Uri url = new Uri(new Uri("http://" + host + "/"), request[1]);
                    Console.WriteLine("GET " + url + (range == null ? "" : " (" + range + ")"));
                    if (url.AbsolutePath.EndsWith("/downloads.php"))
                        SendList(stream, url);
                    else if (url.AbsolutePath.StartsWith("/files/"))
                        SendFile(stream, Uri.UnescapeDataString(url.AbsolutePath.Substring(7)), range);
                    else
                        Send(stream, "404 Not Found", null, null);
                } catch (IOException) {
                    // el cliente cerró la conexión
                }
            }
        }

        private void SendList(Stream stream, Uri url)
        {
            List<object> files = new List<object>();
            foreach (string path in Directory.GetFiles(folder)) {
                string name = Path.GetFileName(path);
                if (name.EndsWith(".sha1")) continue;
                string sha1;
                if (File.Exists(path + ".sha1")) {
                    sha1 = File.ReadAllText(path + ".sha1").Trim().Split(' ')[0];
                } else {
                    using (FileStream data = File.OpenRead(path))
                    using (SHA1 hash = SHA1.Create())
                        sha1 = BitConverter.ToString(hash.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
                }
                files.Add(new {
                    name = name,
                    downloadURL = "http://" + url.Authority + "/files/" + Uri.EscapeDataString(name),
                    SHA1 = sha1,
                    size = new FileInfo(path).Length
                });
            }
            string json = JsonConvert.SerializeObject(new { files = files, command = command, @params = parameters });
            Send(stream, "200 OK", "Content-Type: application/json\r\n", Encoding.UTF8.GetBytes(json));
        }

        private void SendFile(Stream stream, string name, string range)
        {
            string path = Path.Combine(folder, name);
            if (name.IndexOfAny(new char[] { '/', '\\' }) >= 0 || !File.Exists(path)) {
                Send(stream, "404 Not Found", null, null);
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            Match m = range == null ? Match.Empty : Regex.Match(range, @"^bytes=(\d+)-(\d*)$");
            if (!m.Success) {
                Send(stream, "200 OK", "Content-Type: application/octet-stream\r\n", data);
                return;
            }
            long from = long.Parse(m.Groups[1].Value);
            long to = m.Groups[2].Value.Length > 0 ? Math.Min(long.Parse(m.Groups[2].Value), data.Length - 1) : data.Length - 1;
            if (from > to) {
                Send(stream, "416 Range Not Satisfiable", "Content-Range: bytes */" + data.Length + "\r\n", null);
                return;
            }
            byte[] part = new byte[to - from + 1];
            Array.Copy(data, from, part, 0, part.Length);
            Send(stream, "206 Partial Content", "Content-Type: application/octet-stream\r\nContent-Range: bytes " + from + "-" + to + "/" + data.Length + "\r\n", part);
        }

        private static void Send(Stream stream, string status, string headers, byte[] body)
        {
            body = body ?? new byte[0];
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + headers + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3) {
                Console.Error.WriteLine("Usage: mono UpdateServer.exe <port> <folder> <command> [<params>]");
                Environment.Exit(2);
            }
            Server server = new Server(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? args[3] : "");
            server.Start();
            Console.WriteLine("Update server on 127.0.0.1:" + server.Port + " serving " + args[1] + "; updater proxy setting: " + new Org.Melrotor.MisaTo.NortaRio.ConnectionConfig(Org.Melrotor.MisaTo.NortaRio.ConnectionConfig.modeType.CUSTOM_PROXY, "127.0.0.1", server.Port).SerializeAsString());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
