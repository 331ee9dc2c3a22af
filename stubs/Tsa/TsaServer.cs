// Stand-in for a time-stamping authority (RFC 3161 over HTTP), which can't be had.
// It listens on 127.0.0.1 only; a TSA entry of the signing settings points at it
// (Url http://127.0.0.1:<port>/tsa). Each POST of an application/timestamp-query gets a real
// application/timestamp-reply from BouncyCastle's TimeStampResponseGenerator, signed with the
// TSA's own key (SHA-256 with RSA, policy 1.3.6.1.4.1.35788.99.1 unless the request names one,
// nonce echoed, the TSA certificate included when asked). Basic authentication is not checked.
// Usage: mono Tsa.exe <port> [<tsa.p12> <password>]   (without a PKCS#12 it makes its own
// self-signed TSA certificate and writes it to tsa.cer beside the program).
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace Tsa
{
    public class TsaServer
    {
        public const string POLICY = "1.3.6.1.4.1.35788.99.1";

        private readonly HttpListener listener = new HttpListener();
        private readonly TimeStampResponseGenerator generator;
        private readonly int port;
        private long serial = DateTime.UtcNow.Ticks;

        /// <summary>
        /// chain[0] is the TSA certificate (with the critical timeStamping extended key usage);
        /// the whole chain goes into the tokens.
        /// </summary>
        public TsaServer(int port, AsymmetricKeyParameter key, X509Certificate[] chain)
        {
            this.port = port;
            TimeStampTokenGenerator tokens = new TimeStampTokenGenerator(key, chain[0], TspAlgorithms.Sha256, POLICY);
            tokens.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(chain)));
            generator = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + port + "/tsa"; }
        }

        /// <summary>
        /// A free port on 127.0.0.1.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// A self-signed TSA identity: RSA 2048, extended key usage timeStamping (critical).
        /// </summary>
        public static void MakeIdentity(out AsymmetricKeyParameter key, out X509Certificate cert)
        {
            RsaKeyPairGenerator kpg = new RsaKeyPairGenerator();
            kpg.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair kp = kpg.GenerateKeyPair();
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            X509Name name = new X509Name("CN=MisaTo test TSA,O=Melrotor Systems");
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            gen.SetIssuerDN(name);
            gen.SetSubjectDN(name);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(5));
            gen.SetPublicKey(kp.Public);
            gen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping));
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            key = kp.Private;
            cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", kp.Private));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() => {
                try {
                    while (true) {
                        HttpListenerContext ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(delegate { Handle(ctx); });
                    }
                } catch (Exception) {
                    // parado
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext ctx)
        {
            try {
                MemoryStream body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                TimeStampResponse resp;
                try {
                    TimeStampRequest req = new TimeStampRequest(body.ToArray());
                    resp = generator.Generate(req, BigInteger.ValueOf(Interlocked.Increment(ref serial)), DateTime.UtcNow);
                } catch (Exception e) {
                    Console.Error.WriteLine("TSA: bad request: " + e.Message);
                    resp = generator.GenerateFailResponse(PkiStatus.Rejection, PkiFailureInfo.BadDataFormat, e.Message);
                }
                byte[] data = resp.GetEncoded();
                ctx.Response.ContentType = "application/timestamp-reply";
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
            } finally {
                ctx.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            AsymmetricKeyParameter key = null;
            X509Certificate[] chain;
            if (args.Length >= 3) {
                Pkcs12Store p12 = new Pkcs12Store(File.OpenRead(args[1]), args[2].ToCharArray());
                ArrayList certs = new ArrayList();
                foreach (string alias in p12.Aliases) {
                    if (p12.IsKeyEntry(alias)) {
                        key = p12.GetKey(alias).Key;
                        foreach (X509CertificateEntry c in p12.GetCertificateChain(alias)) {
                            certs.Add(c.Certificate);
                        }
                        break;
                    }
                }
                chain = (X509Certificate[])certs.ToArray(typeof(X509Certificate));
            } else {
                X509Certificate cert;
                MakeIdentity(out key, out cert);
                chain = new X509Certificate[] { cert };
                File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tsa.cer"), cert.GetEncoded());
            }
            TsaServer server = new TsaServer(port, key, chain);
            server.Start();
            Console.WriteLine("TSA on " + server.Url + " (" + chain[0].SubjectDN + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
