using System;
using System.Threading;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    /// <summary>
    /// Aloja el PKCS11Proxy en el canal que indica el cliente (único argumento). Termina con
    /// Client2Server.ForceExitProgram o cuando el cliente deja de responder.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            new Remoting().StartServer(args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
