/*
 * Shows a borderless, centered wait window with the caller's image and text, using two WinForms
 * timers to delay its appearance and to defer its removal. Show starts a WaitForEnable timer, and
 * a Hide before that timer fires cancels it, so short tasks never flash the window. Once the
 * window is shown, hide requests are held for WaitForDisable milliseconds through disable_later
 * and for_disable, and the second timer then applies them. Close asks for the hide plus a real
 * close, then pumps messages until the form is hidden.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace Org.Melrotor.MisaTo.API_Firma {
	public class CertWait : System.Windows.Forms.Form
	{
		private System.Windows.Forms.IWin32Window _owner;

		private bool for_close;
		private bool for_enable;
		private bool for_disable;
		/// <summary>
		/// True during the minimum display time; while it is set, a hide request only sets
		/// for_disable.
		/// </summary>
		private bool disable_later;
		private System.Windows.Forms.Timer time_for_enable;
		private System.Windows.Forms.Timer time_for_disable;

		private bool fake_visible;

		/// <summary>
		/// Both intervals are in milliseconds. Example: after Show, a Hide at 300 ms means nothing
		/// ever appears, while a Hide at 800 ms keeps the form up until 2500 ms.
		/// </summary>
		public int WaitForEnable = 500;
		public int WaitForDisable = 2000;
		private System.Windows.Forms.Label label1;
		private PictureBox pictureBox1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		// ---------------------------------------------------------------------------------
		// Constructors
		public CertWait (string str, Bitmap bmp)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			pictureBox1.Image = bmp;
			label1.Text=str;
			Lang.changeFormLang(this);
		}

		// ---------------------------------------------------------------------------------
		// Methods

		public void Show(IWin32Window owner)
		{		
			_owner = owner;
			for_close = false;
			make_enable();
		}

		public void Show()
		{
			_owner = null;
			for_close = false;
			make_enable();
		}

		public void Hide() {
			make_disable();
		}

		public void Close() {
			fake_visible = true;
			for_close = true;
			make_disable();

			WinCalls.NativeMessage msg = default(WinCalls.NativeMessage);
			// Blocks the caller while dispatching messages so the timer ticks can still run; the
			// loop ends once the deferred hide sets base.Visible to false, and is skipped if the
			// form never appeared.
			while (base.Visible) {
				WinCalls.GetMessage(out msg, IntPtr.Zero, 0u, 0u);
				WinCalls.TranslateMessage(ref msg);
				WinCalls.DispatchMessage(ref msg);
			}
		}

		private void cancel_disable()
		{
			if (time_for_disable != null){
				time_for_disable.Enabled = false;
				time_for_disable = null;
			}
		}

		private void cancel_enable()
		{		
			if (time_for_enable != null) {
				time_for_enable.Enabled = false;
				time_for_enable = null;
			}
			
			for_enable = false;
		}

		private void make_disable()
		{
			if (disable_later) {
				for_disable = true;
				return;
			} 
		
			cancel_enable();
			cancel_disable();
			base.Visible = false;
			
			if (for_close) base.Close();			
		}

		private void make_enable()
		{
			// A show during the minimum display time only withdraws the pending hide, so the form
			// stays up without restarting any timer.
			if (disable_later) for_disable = false;
			else cancel_disable();
		
			// A show already waiting on its timer is not scheduled twice.
			if (for_enable) return;		
			for_enable = true;
		
			time_for_enable = new System.Windows.Forms.Timer();
			time_for_enable.Tick += new EventHandler(time_for_enable_Tick);

			time_for_enable.Interval = WaitForEnable;
			time_for_enable.Start();
		}

		private void time_for_enable_Tick(object sender, EventArgs e) {
			time_for_enable.Stop();
			time_for_enable = null;

			// Skips the show if the request was withdrawn before this tick ran.
			if (!for_enable) return;

			disable_later = true;
			for_disable = false;

			if (_owner != null) base.Show(_owner);
			else base.Show();

			time_for_disable = new System.Windows.Forms.Timer();
			time_for_disable.Tick += new EventHandler(this.time_for_disable_Tick);

			time_for_disable.Interval = WaitForDisable;
			time_for_disable.Start();
		}

		private void time_for_disable_Tick(object sender, EventArgs e) {
			time_for_disable.Stop();
			time_for_disable = null;

			disable_later = false;
			// Applies a hide or close that was requested while the form was being held.
			if (for_disable) make_disable();
		}

		// ------------------------------------------------------------------------
		// Properties

		public bool Visible {
			get {
				return fake_visible;
			}

			set {
				fake_visible = value;
				if (value) Show();
				else Hide();
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(118, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(0, 13);
			this.label1.TabIndex = 0;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Image = global::Org.Melrotor.MisaTo.API_Firma.Properties.Resources.comprobandoelestadodelfiche;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(431, 73);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// CertWait
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.ClientSize = new System.Drawing.Size(431, 73);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "CertWait";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		// ---------------------------------------------------------------------------------

	}
}
