using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.PluginBase
{
    /// <summary>
    /// A button a plug-in offers to the host. The host orders the buttons by ascending priority;
    /// pluginName tells which page of the plug-in the button opens (null means the plug-in's own
    /// name).
    /// </summary>
    public class ButtonInfo
    {
        public Button button;
        public double priority;
        public string pluginName;
    }
}
