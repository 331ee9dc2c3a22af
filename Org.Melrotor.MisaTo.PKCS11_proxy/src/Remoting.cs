using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Threading;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    /// <summary>
    /// Canal entre el cliente (PKCS11Operations remoto) y el proceso servidor que aloja el PKCS11Proxy.
    /// Cliente: StartClient arranca el servidor, WaitRemote espera a que responda y abra el canal de
    /// vuelta, GetPKCS11Proxy da el proxy remoto, CloseClient cierra el servidor.
    /// Servidor: StartServer publica Client2Server y PKCS11Proxy; StartServerBack conecta con el
    /// cliente, le avisa (start) y cierra el proceso cuando el cliente deja de responder.
    /// </summary>
    public class Remoting
    {
        /// <summary>Ejecutable del servidor, junto a este ensamblado.</summary>
        private const string ServerProgram = "Org.Melrotor.MisaTo.PKCS11_proxy.Server.exe";

        /// <summary>Instancia de este proceso: en el cliente la que arrancó el servidor, en el servidor la que lo sirve.</summary>
        public static Remoting lastServerInstance;

        private const int timeout = 30000;

        public Client2Server C2S;

        private IpcChannel channel;
        private string serverChannel;
        private string backChannel;
        private Server2Client S2C;
        private Process server;
        private ManualResetEvent started = new ManualResetEvent(false);

        static Remoting()
        {
            // Los objetos publicados viven mientras el proceso
            LifetimeServices.LeaseTime = TimeSpan.Zero;
        }

        private void OpenChannel(string name)
        {
            IDictionary props = new Hashtable();
            props["name"] = name;
            props["portName"] = name;
            BinaryServerFormatterSinkProvider serverSink = new BinaryServerFormatterSinkProvider();
            serverSink.TypeFilterLevel = TypeFilterLevel.Full;
            channel = new IpcChannel(props, new BinaryClientFormatterSinkProvider(), serverSink);
            ChannelServices.RegisterChannel(channel, false);
        }

        private static object Connect(Type type, string channelName, string uri)
        {
            return Activator.GetObject(type, "ipc://" + channelName + "/" + uri);
        }

        #region cliente
        public void StartClient()
        {
            lastServerInstance = this;
            serverChannel = "PKCS11_proxy_" + Process.GetCurrentProcess().Id + "_" + Guid.NewGuid().ToString("N");
            backChannel = serverChannel + "_back";
            OpenChannel(backChannel);
            S2C = new Server2Client();
            RemotingServices.Marshal(S2C, backChannel);

            // CodeBase: la carpeta original aunque el ensamblado se cargue de una copia (shadow copy)
            string program = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Remoting).Assembly.CodeBase).LocalPath), ServerProgram);
            ProcessStartInfo psi = new ProcessStartInfo(program, serverChannel);
            if (Type.GetType("Mono.Runtime") != null)
            {
                psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + program + "\" " + serverChannel);
            }
            psi.UseShellExecute = false;
            server = Process.Start(psi);
        }

        /// <summary>
        /// Espera a que el servidor responda, le pide abrir el canal de vuelta y espera su aviso.
        /// False si no llega a tiempo o el servidor termina antes.
        /// </summary>
        public bool WaitRemote()
        {
            C2S = (Client2Server)Connect(typeof(Client2Server), serverChannel, "C2S");
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    if (C2S.ping()) { break; }
                }
                catch
                {
                    if (server.HasExited || sw.ElapsedMilliseconds > timeout) { return false; }
                    Thread.Sleep(100);
                }
            }
            C2S.setBackChannel(backChannel);
            return started.WaitOne(timeout);
        }

        public PKCS11Proxy GetPKCS11Proxy()
        {
            return (PKCS11Proxy)Connect(typeof(PKCS11Proxy), serverChannel, "PKCS11Proxy");
        }

        public void CloseClient()
        {
            try
            {
                C2S.ForceExitProgram();
            }
            catch { }
            try
            {
                server.WaitForExit(5000);
            }
            catch { }
            RemotingServices.Disconnect(S2C);
            ChannelServices.UnregisterChannel(channel);
        }
        #endregion

        #region servidor
        public void StartServer(string channelName)
        {
            lastServerInstance = this;
            OpenChannel(channelName);
            RemotingServices.Marshal(new Client2Server(), "C2S");
            RemotingServices.Marshal(new PKCS11Proxy(), "PKCS11Proxy");
        }

        /// <summary>
        /// Conecta con el canal del cliente y le avisa de que el servidor está listo. Mientras el
        /// cliente responda el servidor sigue; si deja de responder, el proceso termina.
        /// </summary>
        public void StartServerBack(string nchannel)
        {
            S2C = (Server2Client)Connect(typeof(Server2Client), nchannel, nchannel);
            S2C.start();
            Thread watch = new Thread(delegate()
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        S2C.ping();
                    }
                    catch
                    {
                        Environment.Exit(0);
                    }
                }
            });
            watch.IsBackground = true;
            watch.Start();
        }

        /// <summary>Aviso del servidor al cliente: ya está listo.</summary>
        public void start()
        {
            started.Set();
        }
        #endregion
    }
}
