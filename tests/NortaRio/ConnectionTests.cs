/*
 * Checks Connection against servers in the same process on loopback: an HttpListener that echoes
 * each request, a raw TCP listener posing as an HTTP proxy, and a TLS listener with a freshly made
 * certificate. Each server runs on a background thread for a fixed number of connections, and the
 * test joins it before stopping the listener. The last test turns on the static
 * disableCertificateChecks flag, which every Connection shares, and turns it off again in finally.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Pkcs;
using Org.Melrotor.MisaTo.NortaRio;
using Xunit;

namespace Security.Tests.NortaRio
{
    public class ConnectionTests
    {
        [Fact]
        public void GetAndPostReachTheServer()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so
            // HttpListener can take that port for its prefix.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Thread t = new Thread(() => {
                // Two requests, DoGet then DoPost. Each reply is method, path, content type and
                // body joined by spaces, so a GET with no body gives "GET /crl  " with two
                // trailing spaces.
                for (int i = 0; i < 2; i++) {
                    HttpListenerContext c = server.GetContext();
                    byte[] r = Encoding.UTF8.GetBytes(c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath + " "
                        + c.Request.ContentType + " " + new StreamReader(c.Request.InputStream).ReadToEnd());
                    c.Response.OutputStream.Write(r, 0, r.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true };
            t.Start();
            Connection con = new Connection();
            Assert.Equal("GET /crl  ", Encoding.UTF8.GetString(con.DoGet(url + "crl")));
            int status = 0;
            // status comes back by ref with the HTTP code of the reply.
            byte[] res = con.DoPost(url + "tsa", Encoding.UTF8.GetBytes("peticion"), "application/timestamp-query", "application/timestamp-reply", null, null, ref status);
            Assert.Equal("POST /tsa application/timestamp-query peticion", Encoding.UTF8.GetString(res));
            Assert.Equal(200, status);
            t.Join();
            server.Stop();
        }

        [Fact]
        public void CustomProxyGetsTheRequest()
        {
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            string requestLine = null;
            Thread t = new Thread(() => {
                using (TcpClient c = proxy.AcceptTcpClient()) {
                    StreamReader rd = new StreamReader(c.GetStream());
                    requestLine = rd.ReadLine();
                    // Reads the request line, skips headers up to the empty line, then answers
                    // with a minimal HTTP/1.0 reply whose body is the 2 bytes "ok".
                    while (rd.ReadLine().Length > 0) { }
                    byte[] r = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\n\r\nok");
                    c.GetStream().Write(r, 0, r.Length);
                }
            }) { IsBackground = true };
            t.Start();
            Connection con = new Connection();
            con.connectionConfig = new ConnectionConfig(ConnectionConfig.modeType.CUSTOM_PROXY, "127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port);
            // .invalid never resolves: only the proxy can answer.
            Assert.Equal("ok", Encoding.UTF8.GetString(con.DoGet("http://tsa.firma.invalid/x")));
            t.Join();
            proxy.Stop();
            // An absolute URI in the request line shows the request was sent to the proxy.
            Assert.Equal("GET http://tsa.firma.invalid/x HTTP/1.1", requestLine);
        }

        [Fact]
        public void DisabledCertificateChecksCoverOnlyTheConnectionsOwnRequests()
        {
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter key;
            Org.BouncyCastle.X509.X509Certificate cert;
            Tsa.TsaServer.MakeIdentity(out key, out cert);
            Pkcs12Store p12 = new Pkcs12StoreBuilder().Build();
            // The key and certificate from MakeIdentity are packed into PKCS#12 so that
            // X509Certificate2 carries the private key AuthenticateAsServer needs.
            p12.SetKeyEntry("tls", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(cert) });
            MemoryStream pfx = new MemoryStream();
            p12.Save(pfx, "clave".ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
            X509Certificate2 serverCert = new X509Certificate2(pfx.ToArray(), "clave", X509KeyStorageFlags.Exportable);
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // Two requests: Connection's, then the plain one whose handshake fails.
            Thread t = new Thread(() => {
                for (int i = 0; i < 2; i++) {
                    using (TcpClient c = server.AcceptTcpClient()) {
                        // The catch takes the failed handshake of the second request, so the loop
                        // still ends and Join returns.
                        try {
                            SslStream ssl = new SslStream(c.GetStream());
                            ssl.AuthenticateAsServer(serverCert);
                            StreamReader rd = new StreamReader(ssl);
                            while (rd.ReadLine().Length > 0) { }
                            byte[] r = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\n\r\nok");
                            ssl.Write(r, 0, r.Length);
                            ssl.Close();
                        } catch (Exception) { }
                    }
                }
            }) { IsBackground = true };
            t.Start();
            string url = "https://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
            // The flag is static: it is restored in finally so later tests run with checks
            // enabled.
            Connection.disableCertificateChecks = true;
            try {
                Assert.Equal("ok", Encoding.UTF8.GetString(new Connection().DoGet(url)));
                // Any other request of the process still checks the server's certificate.
                Assert.Throws<WebException>(() => WebRequest.Create(url).GetResponse());
                t.Join();
            } finally {
                Connection.disableCertificateChecks = false;
                server.Stop();
            }
        }
    }
}
