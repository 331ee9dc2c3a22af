/*
 * Sends a GET with an empty path through a NortaRio Connection and returns NO whatever the
 * response is.
 */
using Org.Melrotor.MisaTo.NortaRio;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.Firma
{
    class UPDManager
    {
        public enum Actualiz { YES, NO };
        Org.Melrotor.MisaTo.NortaRio.Connection conex = new Org.Melrotor.MisaTo.NortaRio.Connection();
        public Actualiz checkUpdates()
        {
            conex.DoGet("");
            return Actualiz.NO;
        }
    }
}
