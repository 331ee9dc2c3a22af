/*
 * Remotely callable object that answers liveness checks and starts the current server instance.
 */
using System;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    public class Server2Client: MarshalByRefObject
    {
        public bool ping()
        {
            return true;
        }
        public void start()
        {
            Remoting.lastServerInstance.start();
        }
    }
}
