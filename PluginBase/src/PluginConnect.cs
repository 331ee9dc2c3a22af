using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.PluginBase
{
    /// <summary>
    /// Base of every plug-in of the suite. A plug-in assembly offers a subclass with a public
    /// static getInstance() returning its instance; the Loader builds it through that method and
    /// calls initializePlugin with the host's main window. Beyond the overrides, host and plug-in
    /// talk through string-keyed getProperty and setProperty calls, and unknown keys are ignored.
    /// </summary>
    public abstract class PluginConnect
    {
        /// <summary>
        /// Bit flags of the kind of plug-in: 8 = theme, 16 = update component.
        /// </summary>
        public int type = 0;

        public delegate void LogGateway(string data);

        private static LogGateway logGateway = null;

        /// <summary>
        /// The host registers where the plug-ins' log lines go.
        /// </summary>
        public static void setupLog(LogGateway gateway)
        {
            logGateway = gateway;
        }

        /// <summary>
        /// Writes a line to the host's log; without a registered gateway the line is dropped.
        /// </summary>
        public static void Log(string data)
        {
            LogGateway gw = logGateway;
            if (gw != null)
            {
                gw(data);
            }
        }

        public abstract void initializePlugin(Control reference);

        public abstract Control getMainForm(Form f);

        public abstract ButtonInfo getButton();

        public abstract Control getMenu();

        public abstract string getTitle();

        public abstract string getPluginName();

        public virtual object getProperty(string propertyName)
        {
            return null;
        }

        public virtual void setProperty(string propertyName, object value)
        {
        }

        /// <summary>
        /// What the Loader keeps for each plug-in.
        /// </summary>
        public class PluginInfo
        {
            public PluginConnect plugin;
            public Dictionary<string, string> data = new Dictionary<string, string>();
            public string version;
        }
    }
}
