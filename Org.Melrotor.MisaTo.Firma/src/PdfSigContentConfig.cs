/*
 * Lets the user configure the visible PDF signature stamp: the text type, a background image,
 * whether the date is left out, and an area inside the image for text. The constructor builds the
 * controls, then setup copies the shared SignConfig into a working PDFSigContentData and shows it
 * on the controls. Each control handler changes config, then calls refreshImageInForm to redraw
 * the preview and updateButtons to work out which controls and Accept are enabled. Every handler
 * that checks formRealActive returns early until setup has finished filling the controls. Accept
 * runs the optional apply callback and exports config into the SignConfig.
 */
namespace Org.Melrotor.MisaTo.Firma
{
	using Org.Melrotor.MisaTo.Firma;
	using Org.Melrotor.MisaTo.API_Firma;
	using PDFVisor;
	using System.Windows.Forms;
	using System.Drawing;
	using System;


	public class PdfSigContentConfig : Form {
		
		/// <summary>
		/// Working copy edited by the dialog. It reaches sc only through export on Accept.
		/// </summary>
		protected PDFSigContentData config;

		/// <summary>
		/// Optional callback. It may be null, and Accept calls it only when it is set, before
		/// exporting config.
		/// </summary>
		protected PluginBase.Delegates.Proc enableApply;

		/// <summary>
		/// Shared configuration from the caller. The constructor writes xsVersion into it, setup
		/// imports from it, and Accept exports config back into it.
		/// </summary>
		protected SignConfig sc;

		/** Protects the accept/apply/cancel clicks */
		protected bool formRealActive;

		#region controliti

		/// <summary>
		/// Disposed in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBoxSignatureTextType;
		private System.Windows.Forms.TextBox textBoxImagePath;
		private System.Windows.Forms.Button buttonImageSearch;
		private System.Windows.Forms.Button buttonImageRemove;
		private System.Windows.Forms.Button butSetupCustomText;
		private System.Windows.Forms.Label labelFont;
		private System.Windows.Forms.TextBox textBoxFontPath;
		private System.Windows.Forms.Button buttonFontSearch;
		private System.Windows.Forms.Button buttonFontRemove;
		private System.Windows.Forms.CheckBox checkBoxIncludeDate;
		private System.Windows.Forms.CheckBox checkBoxTextInImage;
		private System.Windows.Forms.Button buttonAccept;
		private System.Windows.Forms.Button buttonCancel;
		private PDFVisor.PdfViewControl pdfViewControl1;
		private System.Windows.Forms.Panel panel1;
	
		
		/// <summary>
		/// Replaces the designer's plain string items with ComboItem wrappers that carry a
		/// PdfSigTextType. Both selectComboItem in setup and the type check in the combo handler
		/// depend on these wrappers. It also hides the font controls and subscribes to the
		/// preview's select and unselect events, with a minimum selection of 5 by 5.
		/// </summary>
		private void otherInitializeComponent()
		{
			labelFont.Visible = false;
			textBoxFontPath.Visible = false;
			buttonFontSearch.Visible = false;
			buttonFontRemove.Visible = false;
			
			comboBoxSignatureTextType.Items.Clear();
			comboBoxSignatureTextType.Items.Add(new ComboItem<PdfSigTextType>(Lang.getString("Default"),PdfSigTextType.DEFAULT));
			comboBoxSignatureTextType.Items.Add(new ComboItem<PdfSigTextType>(Lang.getString("Custom"), PdfSigTextType.CUSTOM));
			comboBoxSignatureTextType.Items.Add(new ComboItem<PdfSigTextType>(Lang.getString("Only image"), PdfSigTextType.ONLY_IMAGE));
			
		
			
			pdfViewControl1.SelectPosition += new PdfViewControl.SelectPositionEventHandler(pdfViewControl1_SelectPosition);
			pdfViewControl1.UnselectPosition += new PdfViewControl.UnselectPositionEventHandler(pdfViewControl1_UnselectPosition);
			pdfViewControl1.SetMinimumSelectionSize(new Size(5, 5));
		}
		
		#endregion

		/// <summary>
		/// Order matters: the fields are set first, then the controls are created and adjusted, the
		/// form is translated, and setup fills everything from sc last.
		/// </summary>
		public PdfSigContentConfig(SignConfig sc, PluginBase.Delegates.Proc enableApply)
		{
			this.enableApply = enableApply;
			this.sc = sc;
		
			
			// Writes into the shared sc as soon as the dialog is built, whether or not it is
			// accepted.
			this.sc.genericConfig.xsVersion = Principal.xsVersion;
			
			// Kept false so that events raised while the controls are built and filled are ignored
			// by the guarded handlers.
			formRealActive = false;
			//
			// Required for Win Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, because it uses the controls created there.
			otherInitializeComponent();
			Lang.changeFormLang(this);	
			
			setup(sc);
		}
		
		/** Updates the internal image stored in this form */
		private void refreshImageInForm()
		{
			// The form repaints before config rebuilds its image, and the preview is then updated
			// from config.imgSignature.
			this.Refresh();
			config.refreshImage();
			
			PdfViewControl.RelativeRectangle previousPosition;
			
			// With an image, the preview control keeps its current size and only its background
			// and selection are replaced.
			if (config.imgSignature != null) {
				//keep last position, if image changes
				previousPosition = pdfViewControl1.getSelPosition();
			
				pdfViewControl1.setImageBackground(config.imgSignature);
				
				pdfViewControl1.setSelPosition(previousPosition);
				
			}
			else
			{
				//keep position if it fits
				//change size 
				previousPosition = pdfViewControl1.getSelPosition();
				// With no image, the preview takes the signature size rounded down, e.g. 120.7 x
				// 40.2 becomes 120 x 40.
				pdfViewControl1.Size = new Size((int)Math.Floor(config.signatureWidth), (int)Math.Floor(config.signatureHeight));
				
				pdfViewControl1.setImageBackground(null);
				
				pdfViewControl1.setSelPosition(previousPosition);
			}
		}
		
		
		
		/** Updates the internal structure config with the values received, and keeps it up to date. */
		private void setup(SignConfig sc)
		{
			
			// A new working copy is made on each setup, so nothing from an earlier edit remains.
			config = new PDFSigContentData();
			
			//needed to setup name correctly if custom test is shown.
			config.setupCustomText(this.sc, Principal.manageCert);
			
			//loads or reinitializes from sc
			config.import(sc);
			
		
			//initialize
			
			ComboItem<PdfSigTextType>.selectComboItem(comboBoxSignatureTextType, config.sigTextType);
			// When there is no stored image path, the text box keeps its designer value.
			if (config.imagePath != null)
				textBoxImagePath.Text = config.imagePath;

			
			// The box text is "Don't include...", so a checked box means the date and time are
			// excluded.
			checkBoxIncludeDate.Checked = config.excludeDateTime;
			bool tinI = config.setTextInImage;
			checkBoxTextInImage.Checked = tinI;
			
			
			// Without text in the image, any stored position is dropped so it cannot carry over.
			if (!tinI)
			{
				pdfViewControl1.setSelPosition(null);
				config.positionTextInImage = null;
			}
			else
			{
				//fix the size of the selected rectangle
				PdfViewControl.RelativeRectangle selRect = PdfViewControl.RelativeRectangle.getFromCoordinateRectangle(config.positionTextInImage);
			
				pdfViewControl1.setSelPosition(selRect);
				formRealActive = true;
			}
			
			//components active
			updateButtons();
			
			formRealActive = true; //for form
			
			refreshImageInForm();
			
			updateButtons();
		}
		
		/** Updates button availability and image state also */
		private void updateButtons()
		{
			
			// Worked case: CUSTOM, with an image, text in image set and no marked area. The
			// custom-text button is enabled and the date box is disabled. The text-in-image box is
			// enabled, isPsvEnabled becomes true, Accept is disabled and selection on the preview
			// is allowed.
			PdfSigTextType sigTextType = config.sigTextType;
			
			bool butSetupCustomTxtEnabled = false;
			bool checkBoxIncDateEnabled = false;
			
			bool jsCheckBoxTextInImageEnabled = true;
			bool acceptEnabled = true;
			
			bool checkBoxTextInImageEnabled = false;
			bool isPsvEnabled = false;
			bool isDcpEnabled = true;
			
			// The date option applies only to DEFAULT, and the custom-text button only to CUSTOM.
			// ONLY_IMAGE enables neither.
			if (sigTextType == PdfSigTextType.DEFAULT) {
				checkBoxIncDateEnabled = true;
			}else if (sigTextType == PdfSigTextType.CUSTOM) {
				butSetupCustomTxtEnabled = true;
			}
			
			bool imageIsActive = config.imagePath != null;
			
			// Only-image needs a background image, so Accept is disabled until one is chosen.
			if (sigTextType == PdfSigTextType.ONLY_IMAGE) {
				jsCheckBoxTextInImageEnabled = false;
				isDcpEnabled = false;
				
				if (!imageIsActive) {
					acceptEnabled = false;
				}
			}
			
			// Text can go inside the image only when an image exists and the type is not
			// only-image.
			if (imageIsActive && jsCheckBoxTextInImageEnabled) {
				checkBoxTextInImageEnabled = true;
				if (config.setTextInImage) {
					isPsvEnabled = true;
				}
			}
				
			// Accept stays disabled while text inside the image is enabled but no area has been
			// marked.
			if (isPsvEnabled && config.positionTextInImage == null) {
				acceptEnabled = false;
			}
				
						
			butSetupCustomText.Enabled = butSetupCustomTxtEnabled;
			
			checkBoxIncludeDate.Enabled = checkBoxIncDateEnabled;
			
								
			checkBoxTextInImage.Enabled = checkBoxTextInImageEnabled;
			buttonAccept.Enabled = acceptEnabled;
			
			buttonImageRemove.Enabled = imageIsActive;
			
			// Drawing a selection is possible only while text inside an image is active.
			pdfViewControl1.DisableSelect = !isPsvEnabled;
			
			//font assignment is NOT supported currently
			buttonFontRemove.Enabled = isDcpEnabled;
			buttonFontSearch.Enabled = isDcpEnabled;	
		}

		/* Now utility events */

		void buttonAccept_Click(object sender, EventArgs e)
		{
			// Ignored until setup has completed.
			if (!formRealActive)
				return;
			
			//action if necessary
			if (enableApply != null) {
				// The apply callback runs before the export.
				enableApply();
			}
			
			
			// Only Accept exports config back to sc. Cancel closes without exporting it, though
			// xsVersion was already written in the constructor.
			config.export(sc);
			
			Close();
		}
		
		
		/// <summary>
		/// Closes without exporting, so sc keeps whatever it held apart from xsVersion.
		/// </summary>
		void buttonCancel_Click(object sender, EventArgs e)
		{
			if (!formRealActive)
				return;
			
			Close();
		}

		

		void comboBoxSignatureTextType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!formRealActive)
				return;
			
			// Events raised while setup() fills the controls reach this handler with
			// formRealActive still false and are ignored.
			if (!(sender is System.Windows.Forms.ComboBox))
				return;
				
			object item = ((System.Windows.Forms.ComboBox)sender).SelectedItem;
			
			if (!(item is ComboItem<PdfSigTextType>))
				return;
				
			
			// The new type is stored first, so the refresh and button update below both see it.
			config.sigTextType = ((ComboItem<PdfSigTextType>)item).getId();
			
			
			//no texto no posicion
			if (config.sigTextType == PdfSigTextType.ONLY_IMAGE) {
				config.positionTextInImage = null;
				pdfViewControl1.setSelPosition(null);
				// Unchecking fires checkBoxTextInImage_CheckedChanged, which also clears
				// config.setTextInImage.
				checkBoxTextInImage.Checked = false;
			}
			
			refreshImageInForm();
			updateButtons();
		}

		void checkBoxIncludeDate_CheckedChanged(object sender, EventArgs e)
		{
			if (!formRealActive)
				return;
		
			if (!(sender is System.Windows.Forms.CheckBox))
				return;
				
			// The box is phrased as an exclusion, so Checked is stored directly as
			// excludeDateTime.
			CheckBox checkBox = ((CheckBox)sender);
			
			config.excludeDateTime = checkBox.Checked;
			
			refreshImageInForm();
			updateButtons();
		}

		void checkBoxTextInImage_CheckedChanged(object sender, EventArgs e)
		{
			if (!formRealActive)
				return;
		
			if (!(sender is System.Windows.Forms.CheckBox))
				return;
				
			CheckBox checkBox = ((CheckBox)sender);
			
			bool isChecked = checkBox.Checked;
			
			// The flag is stored before the refresh, so updateButtons can decide whether an area
			// must be marked.
			config.setTextInImage = isChecked;
			
			//removes all info in the pdf visor
			if (!isChecked) {
				pdfViewControl1.setSelPosition(null);
				config.positionTextInImage = null;
			}
			
			//refreshes image
			refreshImageInForm();
			updateButtons();
		}

		void pdfViewControl1_UnselectPosition(object sender, System.EventArgs e)
		{
			if (!formRealActive)
				return;
			
			// Clearing the position while text in image is on disables Accept until a new area is
			// drawn.
			config.positionTextInImage = null;
			
			refreshImageInForm();
			updateButtons();
		}

		void pdfViewControl1_SelectPosition(object sender, PdfViewControl.SelectPositionEventArgs e)
		{
			if (!formRealActive)
				return;
			
			// The rectangle is read back from the control, not from the event arguments.
			PdfViewControl.RelativeRectangle selRect = pdfViewControl1.getSelPosition();
			
			// The position type and corners use their default values. Only the selected rectangle
			// matters here.
			CoordinateRectangle coord = selRect.getCoordinateRectangle(selRect.h, selRect.w, default(PdfConfig.PositionType), default(PdfConfig.cornerPositionType), default(PdfConfig.cornerPositionType));
		
			// Storing a non-null position is what lets updateButtons enable Accept again when text
			// in image is on.
			config.positionTextInImage = coord;
			
			
			refreshImageInForm();
			updateButtons();
		}

		void buttonImageSearch_Click(object sender, EventArgs e)
		{
			if (!formRealActive)
				return;
			
			OpenFileDialog ofd = new OpenFileDialog();
			// The filter offers common image types and PDF, plus an all-files entry.
			ofd.Filter = Lang.getString("Image Files") + "|*.GIF;*.JPG;*.JPEG;*.JP2;*.PNG;*.BMP;*.WMF;*.TIF;*.TIFF;*.PDF|" +	Lang.getString("All files") + " (*.*)|*.*";
			
			// Closing the file dialog without OK leaves config and the controls unchanged.
			if (ofd.ShowDialog(this) != DialogResult.OK)
				return;
			
			PDFConfigImageUtils utils = new PDFConfigImageUtils();
			// On a failed import the message is shown, but the method goes on to refresh the path
			// box, preview and buttons.
			if (!config.importImage(ofd.FileName)) {
				MessageBox.Show(Lang.getString("Unable to open Image"));
			}
			
					
			// Shows config.imagePath whether or not the import succeeded.
			textBoxImagePath.Text = config.imagePath;
			
			refreshImageInForm();
			updateButtons();
		}

		void buttonImageRemove_Click(object sender, EventArgs e)
		{
			if (!formRealActive)
				return;
			
			// resetImage runs first, so the refresh triggered through the checkbox handler already
			// sees no image.
			config.resetImage();
			
			// Unchecking fires checkBoxTextInImage_CheckedChanged, so setTextInImage is cleared
			// along with the image.
			checkBoxTextInImage.Checked = false;
			pdfViewControl1.setSelPosition(null);
			
			config.positionTextInImage = null;
	
			// The path box is emptied because the image has been removed.
			textBoxImagePath.Text = "";
			
			refreshImageInForm();
			updateButtons();
		}

		void butSetupCustomText_Click(object sender, EventArgs e)
		{
			// The custom text dialog starts from the current working text, not from sc.
			PdfSigCustomText pdfCust = new PdfSigCustomText(sc, config.customText);
			
			// Only an OK result copies the edited text into config. Any other result leaves config
			// unchanged.
			if (pdfCust.ShowDialog(this) == DialogResult.OK) {
				config.customText = pdfCust.text;
				
				refreshImageInForm();
			    updateButtons();
			}
		}
	
		/** Clean up any resources being used.
		 * */
		protected override void Dispose( bool disposing )
		{
			// The contained components are released only on an explicit dispose, and the base Form
			// is always disposed.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	
	
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfSigContentConfig));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBoxSignatureTextType = new System.Windows.Forms.ComboBox();
			this.textBoxImagePath = new System.Windows.Forms.TextBox();
			this.buttonImageSearch = new System.Windows.Forms.Button();
			this.buttonImageRemove = new System.Windows.Forms.Button();
			this.butSetupCustomText = new System.Windows.Forms.Button();
			this.labelFont = new System.Windows.Forms.Label();
			this.textBoxFontPath = new System.Windows.Forms.TextBox();
			this.buttonFontSearch = new System.Windows.Forms.Button();
			this.buttonFontRemove = new System.Windows.Forms.Button();
			this.checkBoxIncludeDate = new System.Windows.Forms.CheckBox();
			this.checkBoxTextInImage = new System.Windows.Forms.CheckBox();
			this.buttonAccept = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pdfViewControl1 = new PDFVisor.PdfViewControl();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 128);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(215, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Image for background of PDF visible Stamp:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(13, 13);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(75, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Signature text:";
			// 
			// comboBoxSignatureTextType
			// 
			this.comboBoxSignatureTextType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSignatureTextType.FormattingEnabled = true;
			this.comboBoxSignatureTextType.Items.AddRange(new object[] {
			"Por defecto",
			"Personalizado",
			"Sólo imagen"});
			this.comboBoxSignatureTextType.Location = new System.Drawing.Point(106, 10);
			this.comboBoxSignatureTextType.Name = "comboBoxSignatureTextType";
			this.comboBoxSignatureTextType.Size = new System.Drawing.Size(121, 21);
			this.comboBoxSignatureTextType.TabIndex = 2;
			this.comboBoxSignatureTextType.SelectedIndexChanged += new System.EventHandler(this.comboBoxSignatureTextType_SelectedIndexChanged);
			// 
			// textBoxImagePath
			// 
			this.textBoxImagePath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxImagePath.Location = new System.Drawing.Point(16, 144);
			this.textBoxImagePath.Name = "textBoxImagePath";
			this.textBoxImagePath.ReadOnly = true;
			this.textBoxImagePath.Size = new System.Drawing.Size(211, 20);
			this.textBoxImagePath.TabIndex = 3;
			// 
			// buttonImageSearch
			// 
			this.buttonImageSearch.Location = new System.Drawing.Point(16, 171);
			this.buttonImageSearch.Name = "buttonImageSearch";
			this.buttonImageSearch.Size = new System.Drawing.Size(100, 23);
			this.buttonImageSearch.TabIndex = 4;
			this.buttonImageSearch.Text = "&Search";
			this.buttonImageSearch.UseVisualStyleBackColor = true;
			this.buttonImageSearch.Click += new System.EventHandler(this.buttonImageSearch_Click);
			// 
			// buttonImageRemove
			// 
			this.buttonImageRemove.Location = new System.Drawing.Point(122, 170);
			this.buttonImageRemove.Name = "buttonImageRemove";
			this.buttonImageRemove.Size = new System.Drawing.Size(105, 23);
			this.buttonImageRemove.TabIndex = 5;
			this.buttonImageRemove.Text = "&Remove";
			this.buttonImageRemove.UseVisualStyleBackColor = true;
			this.buttonImageRemove.Click += new System.EventHandler(this.buttonImageRemove_Click);
			// 
			// butSetupCustomText
			// 
			this.butSetupCustomText.Location = new System.Drawing.Point(117, 38);
			this.butSetupCustomText.Name = "butSetupCustomText";
			this.butSetupCustomText.Size = new System.Drawing.Size(110, 23);
			this.butSetupCustomText.TabIndex = 6;
			this.butSetupCustomText.Text = "Define >>>";
			this.butSetupCustomText.UseVisualStyleBackColor = true;
			this.butSetupCustomText.Click += new System.EventHandler(this.butSetupCustomText_Click);
			// 
			// labelFont
			// 
			this.labelFont.AutoSize = true;
			this.labelFont.Location = new System.Drawing.Point(12, 251);
			this.labelFont.Name = "labelFont";
			this.labelFont.Size = new System.Drawing.Size(69, 13);
			this.labelFont.TabIndex = 0;
			this.labelFont.Text = "Custom Font:";
			// 
			// textBoxFontPath
			// 
			this.textBoxFontPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxFontPath.Location = new System.Drawing.Point(16, 267);
			this.textBoxFontPath.Name = "textBoxFontPath";
			this.textBoxFontPath.ReadOnly = true;
			this.textBoxFontPath.Size = new System.Drawing.Size(211, 20);
			this.textBoxFontPath.TabIndex = 3;
			// 
			// buttonFontSearch
			// 
			this.buttonFontSearch.Location = new System.Drawing.Point(16, 294);
			this.buttonFontSearch.Name = "buttonFontSearch";
			this.buttonFontSearch.Size = new System.Drawing.Size(100, 23);
			this.buttonFontSearch.TabIndex = 4;
			this.buttonFontSearch.Text = "Search";
			this.buttonFontSearch.UseVisualStyleBackColor = true;
			// 
			// buttonFontRemove
			// 
			this.buttonFontRemove.Location = new System.Drawing.Point(122, 293);
			this.buttonFontRemove.Name = "buttonFontRemove";
			this.buttonFontRemove.Size = new System.Drawing.Size(105, 23);
			this.buttonFontRemove.TabIndex = 5;
			this.buttonFontRemove.Text = "Remove";
			this.buttonFontRemove.UseVisualStyleBackColor = true;
			// 
			// checkBoxIncludeDate
			// 
			this.checkBoxIncludeDate.Location = new System.Drawing.Point(16, 67);
			this.checkBoxIncludeDate.Name = "checkBoxIncludeDate";
			this.checkBoxIncludeDate.Size = new System.Drawing.Size(211, 49);
			this.checkBoxIncludeDate.TabIndex = 7;
			this.checkBoxIncludeDate.Text = "Don\'t include date and time of the computer in the visible stamp";
			this.checkBoxIncludeDate.UseVisualStyleBackColor = true;
			this.checkBoxIncludeDate.CheckedChanged += new System.EventHandler(this.checkBoxIncludeDate_CheckedChanged);
			// 
			// checkBoxTextInImage
			// 
			this.checkBoxTextInImage.AutoSize = true;
			this.checkBoxTextInImage.Location = new System.Drawing.Point(17, 204);
			this.checkBoxTextInImage.Name = "checkBoxTextInImage";
			this.checkBoxTextInImage.Size = new System.Drawing.Size(132, 17);
			this.checkBoxTextInImage.TabIndex = 8;
			this.checkBoxTextInImage.Text = "Write text inside image";
			this.checkBoxTextInImage.UseVisualStyleBackColor = true;
			this.checkBoxTextInImage.CheckedChanged += new System.EventHandler(this.checkBoxTextInImage_CheckedChanged);
			// 
			// buttonAccept
			// 
			this.buttonAccept.Location = new System.Drawing.Point(22, 471);
			this.buttonAccept.Name = "buttonAccept";
			this.buttonAccept.Size = new System.Drawing.Size(75, 23);
			this.buttonAccept.TabIndex = 9;
			this.buttonAccept.Text = "&Accept";
			this.buttonAccept.UseVisualStyleBackColor = true;
			this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(156, 471);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 10;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Window;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.pdfViewControl1);
			this.panel1.Location = new System.Drawing.Point(269, 10);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(496, 484);
			this.panel1.TabIndex = 12;
			// 
			// pdfViewControl1
			// 
			this.pdfViewControl1.Cursor = System.Windows.Forms.Cursors.Cross;
			this.pdfViewControl1.DisableSelect = false;
			this.pdfViewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pdfViewControl1.IntermediateBorderColor = System.Drawing.Color.Empty;
			this.pdfViewControl1.Location = new System.Drawing.Point(0, 0);
			this.pdfViewControl1.MinimumSelectionSize = new System.Drawing.Size(0, 0);
			this.pdfViewControl1.Name = "pdfViewControl1";
			this.pdfViewControl1.PageSize = new System.Drawing.Size(270, 50);
			this.pdfViewControl1.Size = new System.Drawing.Size(492, 480);
			this.pdfViewControl1.TabIndex = 11;
			this.pdfViewControl1.TabStop = false;
			// 
			// PdfSigContentConfig
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(787, 516);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonAccept);
			this.Controls.Add(this.checkBoxTextInImage);
			this.Controls.Add(this.checkBoxIncludeDate);
			this.Controls.Add(this.butSetupCustomText);
			this.Controls.Add(this.buttonFontRemove);
			this.Controls.Add(this.buttonImageRemove);
			this.Controls.Add(this.buttonFontSearch);
			this.Controls.Add(this.buttonImageSearch);
			this.Controls.Add(this.textBoxFontPath);
			this.Controls.Add(this.textBoxImagePath);
			this.Controls.Add(this.comboBoxSignatureTextType);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.labelFont);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PdfSigContentConfig";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "PDF Signature Content Configuration";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
