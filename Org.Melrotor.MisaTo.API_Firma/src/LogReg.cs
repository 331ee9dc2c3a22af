using System;

namespace Org.Melrotor.MisaTo.API_Firma
{
    /// <summary>
    /// Per-object logger of the signing API. Lines go to the given gateway (006 hands in its
    /// plug-in log), or to the suite's log file (NortaRio.LogReg) when there is none.
    /// </summary>
    public class LogReg
    {
        public delegate void LogGateway(string data);

        private LogGateway gateway;

        public LogReg(LogGateway gateway)
        {
            this.gateway = gateway;
        }

        public void Log(string data)
        {
            if (gateway != null)
            {
                gateway(data);
            }
            else
            {
                NortaRio.LogReg.Log(data);
            }
        }

        /// <summary>
        /// Same format as NortaRio.LogReg: the message, then the stack trace.
        /// </summary>
        public void Log(Exception e)
        {
            Log(e.Message);
            Log(e.StackTrace);
        }

        public LogReg Clone()
        {
            return new LogReg(gateway);
        }
    }
}
