/*
 * Remotely callable object that lets a client start the server's back channel, end the server
 * process with exit code 0, or check that it answers.
 */
using System;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    public class Client2Server : MarshalByRefObject
    {
        public bool setBackChannel(string nchannel)
        {
            Remoting.lastServerInstance.StartServerBack(nchannel);
            return true;
        }
        public void ForceExitProgram()
        {
            Environment.Exit(0);
        }
        public bool ping()
        {
            return true;
        }
    }
}
