/*
 * Sends HTTP POST and GET requests and returns each response body as a byte array. Both request
 * paths set process-wide ServicePointManager options, then build an HttpWebRequest using the
 * instance timeout and the proxy from the current ConnectionConfig. They attach the accept-all
 * certificate callback when the static switch is on, and read the body through ConvertToArray. The
 * shorter DoPost overloads pass null credentials, a throwaway status and no ConnectionData on to
 * the full one. The static switch and default config are shared by every instance, so changing
 * them affects later requests from all instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public class Connection
    {
        private static bool _SSLChecksDisabled = false;
        /// <summary>
        /// Read by each DoPost and DoGet call when it builds its request, so a change applies to
        /// requests created afterwards, not to ones already sent.
        /// </summary>
        public static bool disableCertificateChecks
        {
            get {
                return _SSLChecksDisabled;
            }
            // Only this class's requests take the callback; the rest of the process keeps its checks.
            set {
                _SSLChecksDisabled = value;
            }
        }

        /// <summary>
        /// Returns true whatever the certificate, chain or policy errors are, so the TLS handshake
        /// goes on for any server certificate.
        /// </summary>
        private static bool _ConnectionCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // signal that the certificate is acceptable
            return true;
        }
        
        private ConnectionConfig _connectionConfig = null;

        /// <summary>
        /// One shared fallback instance, used by every Connection whose own config is unset.
        /// </summary>
        public static ConnectionConfig defaultConnectionConfig = new ConnectionConfig();

        /// <summary>
        /// Milliseconds. It is copied into TimeOut when an instance is created, so changing it
        /// later only affects new instances.
        /// </summary>
        public static int DefaultTimeout = 10000;
        public int TimeOut = Connection.DefaultTimeout;
        public bool debug = true;

        public bool preemptive_authentication = false;

        public ConnectionConfig connectionConfig
        {
            get
            {
                // Setting the property back to null makes the instance use the shared default
                // again.
                if(_connectionConfig == null)
                    return defaultConnectionConfig;
                else
                    return _connectionConfig;
            }
            set
            {
                _connectionConfig = value;
            }
        }

        public byte[] DoPost(String url, Byte[] datos, String tipoEmit, String tipoRecib)
        {
            Int32 server_status = 0;
            return DoPost(url, datos, tipoEmit, tipoRecib, null, null, ref server_status);
        }
        public byte[] DoPost(String url, Byte[] datos, String tipoEmit, String tipoRecib, String user, String pass)
        {
            int server_status = 0;
            return DoPost(url, datos, tipoEmit, tipoRecib, user, pass, ref server_status);
        }
        public byte[] DoPost(string url, byte[] datos, string tipoEmit, string tipoRecib, string user, string pass, ref int server_status)
        {
            ConnectionData data = null;
            return DoPost(url, datos, tipoEmit, tipoRecib, user, pass, ref server_status, ref data);
        }
        /// <summary>
        /// The full POST: status and ConnectionData come back through the ref parameters. When data
        /// is null, nothing is recorded beyond server_status. A null datos fails at datos.Length.
        /// </summary>
        public byte[] DoPost(String url, Byte[] datos, String tipoEmit, String tipoRecib, String user, String pass, ref Int32 server_status, ref ConnectionData data)
        {
            // ServicePointManager is static, so these settings apply to the whole process and not
            // only to this request.
            System.Net.ServicePointManager.Expect100Continue = false;
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception)
            {
                // Used if the runtime rejects the combined value, which leaves only the older
                // protocols enabled.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls;
            }

            HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(url);
            if (_SSLChecksDisabled)
                http.ServerCertificateValidationCallback = _ConnectionCertificateValidationCallback;
            if (data != null)
                data.request = http;
            http.Method = "POST";
            http.Timeout = TimeOut;
            http.Proxy = connectionConfig.getWebProxy();
            http.ContentType = tipoEmit;
            // Set before the body is written, and it must equal the bytes written below.
            http.ContentLength = datos.Length;
            // A redirect status is returned to the caller as the response instead of being
            // followed.
            http.AllowAutoRedirect = false;
            http.Headers.Add("X-Program-ID", "MisaTo");

            // Credentials are sent only when both values are non-null. If either one is null, the
            // request carries no authentication.
            if (user != null && pass != null)
            {
                // Preemptive mode sends the header on the first request. For user "a" and pass "b"
                // it is "Basic YTpi". The other branch only answers a server challenge.
                if (preemptive_authentication)
                    http.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user + ":" + pass)));
                else
                {
                    System.Net.NetworkCredential nc = new NetworkCredential(user, pass);
                    http.Credentials = nc;
                }
            }

            http.Accept = tipoRecib;
            Stream a = http.GetRequestStream();
            a.Write(datos, 0, datos.Length);
            a.Close();

            // HttpWebRequest throws a WebException for error statuses, so in that case neither
            // server_status nor data is filled.
            HttpWebResponse response = (HttpWebResponse)http.GetResponse();
            if (data != null)
                data.response = response;

            if (data != null)
            {
                data.HeadersResponse = new Dictionary<String, String>();
                foreach (String header in response.Headers)
                {
                    data.HeadersResponse.Add(header, response.Headers[header]);
                }
            }

            server_status = (Int32)response.StatusCode;
            if (data != null)
                data.server_status = server_status;
            Stream o = response.GetResponseStream();

            byte[] responseArray = ConvertToArray(o);
            o.Close();
            return responseArray;
        }

        /// <summary>
        /// Copies the stream in 32 KiB chunks until Read returns 0. An empty stream gives a
        /// zero-length array. The caller still owns and closes the input stream.
        /// </summary>
        public byte[] ConvertToArray(Stream stream)
        {
            int chunkSize = 1024 * 32;
            byte[] outArray;
            byte[] chunk = new byte[chunkSize];
            int readBytes = 0;

            MemoryStream outStream = new MemoryStream();

            while ((readBytes = stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                outStream.Write(chunk, 0, readBytes);
            }

            outArray = outStream.ToArray();
            outStream.Close();
            return outArray;
        }

        public byte[] DoGet(string url)
        {
            int server_status = 0;
            return DoGet(url, ref server_status);
        }

        public byte[] DoGet(string url, ref int server_status)
        {
            System.Net.ServicePointManager.Expect100Continue = false;
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception)
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls;
            }

            HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(url);
            if (_SSLChecksDisabled)
                http.ServerCertificateValidationCallback = _ConnectionCertificateValidationCallback;
            http.Method = "GET";
            // The connection is closed after this response instead of being kept for reuse.
            http.KeepAlive = false;
            http.Timeout = TimeOut;
            http.Proxy = connectionConfig.getWebProxy();

            HttpWebResponse response = (HttpWebResponse)http.GetResponse();
            server_status = (Int32)response.StatusCode;

            Stream o = response.GetResponseStream();
            byte[] responseArray = ConvertToArray(o);
            o.Close();
            return responseArray;
        }
    } 
}
