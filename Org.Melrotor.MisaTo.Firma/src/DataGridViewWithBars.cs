using System;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Control DataGridView que muestra una barra de hacks para que realice bien el auto-scroll.
    /// Se usa este control en lugar del DataGridView normal.
    /// </summary>
    public class DataGridViewWithBars : DataGridView
    {
        public System.Windows.Forms.AutoScaleMode AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font; //para que no lo añada en el diseñador y pete
        private bool avoidLoop;
        /// <summary>
        /// Static, so one re-entry guard is shared by every grid.
        /// </summary>
        private static bool onresize;
        private System.ComponentModel.IContainer components = null;
        public DataGridViewWithBars()
        {
            InitializeComponent();
            // Mono's grid lays its bars out again on every paint, so forcing them from these
            // events repaints without end (and Application.DoEvents never returns); there the
            // grid keeps its own bars.
            if (Type.GetType("Mono.Runtime") != null) return;
            // The bar is forced visible, and every change to it repositions it again.
            VerticalScrollBar.Visible = true;
            VerticalScrollBar.VisibleChanged += new EventHandler(VerticalScrollBar_VisibleChanged);
            VerticalScrollBar.Invalidated += new System.Windows.Forms.InvalidateEventHandler(VerticalScrollBar_Invalidated);
            VerticalScrollBar.SizeChanged += new System.EventHandler(VerticalScrollBar_SizeChanged);
            VerticalScrollBar.Resize += new EventHandler(VerticalScrollBar_Resize);
            VerticalScrollBar.EnabledChanged += new EventHandler(VerticalScrollBar_EnabledChanged);
        }

        /// <summary>
        /// Rebinding DataSource makes the grid rebuild its rows. Rebinding can fire this event
        /// again, so avoidLoop stops the recursion.
        /// </summary>
        void VerticalScrollBar_EnabledChanged(object sender, EventArgs e)
        {
            if (avoidLoop) { return; }
            avoidLoop = true;
            object ds = this.DataSource;
            this.DataSource = null;
            this.DataSource = ds;
            this.Refresh();
            avoidLoop = false;
        }

        void VerticalScrollBar_Resize(object sender, EventArgs e)
        {
            resize();
        }

        void VerticalScrollBar_SizeChanged(object sender, EventArgs e)
        {
            resize();
        }

        void VerticalScrollBar_VisibleChanged(object sender, EventArgs e)
        {
            resize();
        }
        /// <summary>
        /// Pins the bar 1 px from the top and bottom, flush right. Example: a 200x100 grid with a
        /// 17 px bar gives Top 1, Height 98, Left 183. Setting these raises the same events, which
        /// onresize absorbs. Nothing is done while the grid is disabled.
        /// </summary>
        private void resize()
        {
            if (this.Enabled && !onresize)
            {
                onresize = true;
                VerticalScrollBar.Visible = true;
                VerticalScrollBar.Top = 1;
                VerticalScrollBar.Height = this.Height - 2;
                VerticalScrollBar.Left = this.Width - (VerticalScrollBar.Width);
                onresize = false;
            }
        }

        void VerticalScrollBar_Invalidated(object sender, System.Windows.Forms.InvalidateEventArgs e)
        {
            resize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.Name = "DataGridViewWithBars";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
