/*
 * A TreeView that paints everything during WM_PAINT with optimized double buffering, which reduces
 * flicker.
 */
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public class CustomTreeView : TreeView
    {
        public CustomTreeView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
