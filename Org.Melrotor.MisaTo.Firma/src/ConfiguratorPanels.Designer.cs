using System;
using System.Drawing;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.Firma.Properties;

namespace Org.Melrotor.MisaTo.Firma
{
	partial class ConfiguratorPanels
	{
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Places c in parent with its name, text (null keeps it) and bounds.
		/// </summary>
		private static T add<T>(Control parent, T c, string name, string text, int x, int y, int w, int h) where T : Control
		{
			c.Name = name;
			if (text != null) c.Text = text;
			c.Location = new Point(x, y);
			c.Size = new Size(w, h);
			parent.Controls.Add(c);
			return c;
		}

		/// <summary>
		/// Each TabPage is one panel of the Configurator tree, named as its node id; the Configurator
		/// moves the page's controls into its own view. Every page has its picture and title at the
		/// top and its reset button at the bottom right.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabContainer = new TabControl();
			this.SuspendLayout();
			add(this, this.tabContainer, "tabContainer", null, 0, 0, 508, 418);

			TabPage[] pages = {
				this.selCert = new TabPage(), this.resCert = new TabPage(), this.formFirma = new TabPage(), this.prefFirma = new TabPage(),
				this.policFirma = new TabPage(), this.advFirma = new TabPage(), this.servSello = new TabPage(), this.textPdf = new TabPage(),
				this.widgPdf = new TabPage(), this.advPdf = new TabPage(), this.dirOut = new TabPage(), this.modeOut = new TabPage(),
				this.regAdv = new TabPage(), this.otherAdv = new TabPage() };
			string[] ids = { "selCert", "resCert", "formFirma", "prefFirma", "policFirma", "advFirma", "servSello", "textPdf", "widgPdf", "advPdf", "dirOut", "modeOut", "regAdv", "otherAdv" };
			PictureBox[] pics = {
				this.pictureBox1 = new PictureBox(), this.pictureBox3 = new PictureBox(), this.pictureBox9 = new PictureBox(), this.pictureBox10 = new PictureBox(),
				this.pictureBox13 = new PictureBox(), this.pictureBox11 = new PictureBox(), this.pictureBox12 = new PictureBox(), this.pictureBox2 = new PictureBox(),
				this.pictureBox6 = new PictureBox(), this.pictureBox14 = new PictureBox(), this.pictureBox4 = new PictureBox(), this.pictureBox8 = new PictureBox(),
				this.pictureBox7 = new PictureBox(), this.pictureBox5 = new PictureBox() };
			Image[] images = {
				Resources.configurar_certificado, Resources.configurar_rest_cer, Resources.configurar_firma, Resources.configurar_preferenciasfirma,
				Resources.conf_politicasdefirma, Resources.configurar_adv_firma, Resources.configurar_tiempo, Resources.conf_infopdf,
				Resources.configurar_pdf, Resources.conf_opcionespsd, Resources.configurar_carpeta, Resources.conf_renombrar,
				Resources.conf_guardarlog, Resources.opciones_avanzadas };
			Label[] titles = {
				this.label24 = new Label(), this.label25 = new Label(), this.label19 = new Label(), this.label31 = new Label(),
				this.label45 = new Label(), this.label36 = new Label(), this.label9 = new Label(), this.label34 = new Label(),
				this.label35 = new Label(), this.label53 = new Label(), this.label39 = new Label(), this.label40 = new Label(),
				this.label27 = new Label(), this.label10 = new Label() };
			string[] texts = { "Certificate selection", "Certificate restrictions", "Signature format", "Signature preferences", "Signature policy",
				"Advanced signature options", "Timestamp server", "PDF information", "PDF visible signature", "PDF advanced options",
				"Output folder", "Output mode", "Signatures log", "Other options" };
			Button[] resets = {
				this.restabBut = new Button(), this.button1 = new Button(), this.button3 = new Button(), this.resetSigOpt = new Button(),
				this.button5 = new Button(), this.button4 = new Button(), this.resetDefTS = new Button(), this.resetDefPDF = new Button(),
				this.resetDefApp = new Button(), this.resetAdvPDFbutton = new Button(), this.restabCarp = new Button(), this.resetDefOutMode = new Button(),
				this.resetDefSigLog = new Button(), this.restabAdvanced = new Button() };
			string[] resetNames = { "restabBut", "button1", "button3", "resetSigOpt", "button5", "button4", "resetDefTS", "resetDefPDF", "resetDefApp",
				"resetAdvPDFbutton", "restabCarp", "resetDefOutMode", "resetDefSigLog", "restabAdvanced" };
			string[] picNames = { "pictureBox1", "pictureBox3", "pictureBox9", "pictureBox10", "pictureBox13", "pictureBox11", "pictureBox12",
				"pictureBox2", "pictureBox6", "pictureBox14", "pictureBox4", "pictureBox8", "pictureBox7", "pictureBox5" };
			string[] titleNames = { "label24", "label25", "label19", "label31", "label45", "label36", "label9", "label34", "label35", "label53",
				"label39", "label40", "label27", "label10" };
			for (int i = 0; i < pages.Length; i++)
			{
				pages[i].Name = ids[i];
				pages[i].Text = texts[i];
				pages[i].Size = new Size(500, 392);
				pages[i].BackColor = Color.FromArgb(240, 240, 240);
				this.tabContainer.TabPages.Add(pages[i]);
				add(pages[i], pics[i], picNames[i], null, 10, 8, 48, 48).Image = images[i];
				add(pages[i], titles[i], titleNames[i], texts[i], 68, 24, 420, 20).Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Bold, GraphicsUnit.Pixel);
				add(pages[i], resets[i], resetNames[i], "Restore defaults", 350, 355, 140, 28).UseVisualStyleBackColor = true;
			}

			// selCert
			add(selCert, this.label7 = new Label(), "label7", "Certificate used to sign:", 20, 75, 460, 20);
			add(selCert, this.nameCert = new TextBox(), "nameCert", null, 20, 98, 460, 22).ReadOnly = true;
			add(selCert, this.confCert = new Button(), "confCert", "Select certificate...", 20, 130, 160, 28);
			add(selCert, this.verCerti = new Button(), "verCerti", "View certificate", 190, 130, 160, 28);

			// resCert
			add(resCert, this.cancRevCertBox = new CheckBox(), "cancRevCertBox", "Cancel the signature if the certificate is revoked", 20, 70, 470, 22);
			add(resCert, this.cancExpiredCertBox = new CheckBox(), "cancExpiredCertBox", "Cancel the signature if the certificate is out of its validity period", 20, 95, 470, 22);
			add(resCert, this.useOnlySignPurposeBox = new CheckBox(), "useOnlySignPurposeBox", "Cancel the signature if the certificate is not meant for signing", 20, 120, 470, 22);
			add(resCert, this.checkStart = new CheckBox(), "checkStart", "Check the certificate when the program starts", 20, 155, 470, 22);
			add(resCert, this.activChecks = new CheckBox(), "activChecks", "Check the revocation online when a certificate is selected", 20, 180, 470, 22);
			add(resCert, this.label20 = new Label(), "label20", "Keep revocation data for (minutes):", 20, 218, 250, 20);
			add(resCert, this.timeCacheBox = new TextBox(), "timeCacheBox", null, 275, 215, 70, 22);
			add(resCert, this.label21 = new Label(), "label21", "Older revocation data is fetched again.", 20, 245, 460, 20);

			// formFirma
			add(formFirma, this.panel3 = new Panel(), "panel3", null, 20, 70, 465, 200);
			add(panel3, this.basicSignRadio = new RadioButton(), "basicSignRadio", "Basic signature (CAdES-BES)", 0, 0, 460, 22);
			add(panel3, this.label28 = new Label(), "label28", "The signature holds the signer's certificate and the signing time.", 20, 24, 440, 32);
			add(panel3, this.onlyReferencesSigRadio = new RadioButton(), "onlyReferencesSigRadio", "Signature with revocation references (CAdES-C)", 0, 62, 460, 22);
			add(panel3, this.label29 = new Label(), "label29", "Adds references to the certificate chain and its revocation data.", 20, 86, 440, 32);
			add(panel3, this.extendedSignRadio = new RadioButton(), "extendedSignRadio", "Extended signature with revocation values (CAdES-XL)", 0, 124, 460, 22);
			add(panel3, this.label30 = new Label(), "label30", "Adds the certificate chain and its revocation data, for long term validation.", 20, 148, 440, 32);

			// prefFirma
			add(prefFirma, this.defNativ = new CheckBox(), "defNativ", "Sign PDF documents as PDF signatures by default", 20, 65, 470, 22);
			add(prefFirma, this.cb_pdfTST = new CheckBox(), "cb_pdfTST", "Timestamp PDF documents inside the PDF by default", 20, 88, 470, 22);
			add(prefFirma, this.cb_facturae = new CheckBox(), "cb_facturae", "Sign FacturaE invoices as FacturaE signatures by default", 20, 111, 470, 22);
			add(prefFirma, this.usarServ = new CheckBox(), "usarServ", "Add a timestamp to the signatures", 20, 140, 470, 22);
			add(prefFirma, this.cancNoStamp = new CheckBox(), "cancNoStamp", "Cancel the signature if the timestamp can't be obtained", 40, 163, 450, 22);
			add(prefFirma, this.cancNoRevocBox = new CheckBox(), "cancNoRevocBox", "Cancel the signature if the revocation data can't be obtained", 20, 192, 470, 22);
			add(prefFirma, this.label32 = new Label(), "label32", "PDF signature format:", 20, 225, 460, 20);
			add(prefFirma, this.checkPadesBes = new CheckBox(), "checkPadesBes", "PAdES-BES signature", 20, 247, 470, 22);
			add(prefFirma, this.checkPadesLTV = new CheckBox(), "checkPadesLTV", "PAdES-LTV (adds the validation data to the document)", 40, 270, 450, 22);

			// policFirma
			add(policFirma, this.cb_insertCommit = new CheckBox(), "cb_insertCommit", "Include the commitment type", 20, 62, 470, 22);
			add(policFirma, this.panelCommits = new Panel(), "panelCommits", null, 20, 86, 465, 74);
			RadioButton[] commits = { this.rb_origin = new RadioButton(), this.rb_receipt = new RadioButton(), this.rb_delivery = new RadioButton(),
				this.rb_sender = new RadioButton(), this.rb_approval = new RadioButton(), this.rb_creation = new RadioButton() };
			PictureBox[] commitPics = { this.pB_origin = new PictureBox(), this.pB_receipt = new PictureBox(), this.pB_delivery = new PictureBox(),
				this.pB_sender = new PictureBox(), this.pB_approval = new PictureBox(), this.pB_creation = new PictureBox() };
			string[] commitNames = { "origin", "receipt", "delivery", "sender", "approval", "creation" };
			string[] commitTexts = { "Proof of origin", "Proof of receipt", "Proof of delivery", "Proof of sender", "Proof of approval", "Proof of creation" };
			for (int i = 0; i < commits.Length; i++)
			{
				int x = (i / 3) * 235, y = (i % 3) * 24;
				add(panelCommits, commits[i], "rb_" + commitNames[i], commitTexts[i], x, y, 180, 22).CheckedChanged += new EventHandler(this.commitRadio_CheckedChanged);
				add(panelCommits, commitPics[i], "pB_" + commitNames[i], null, x + 185, y + 3, 16, 16).Image = Resources.ico_signerpolicies;
			}
			this.toolTipOrigin = new ToolTip(this.components);
			this.toolTipReceipt = new ToolTip(this.components);
			this.toolTipDelivery = new ToolTip(this.components);
			this.toolTipSender = new ToolTip(this.components);
			this.toolTipApproval = new ToolTip(this.components);
			this.toolTipCreation = new ToolTip(this.components);
			add(policFirma, this.cb_insertPolicy = new CheckBox(), "cb_insertPolicy", "Include a signature policy", 20, 166, 470, 22);
			add(policFirma, this.panelPolicies = new Panel(), "panelPolicies", null, 20, 190, 465, 120);
			add(panelPolicies, this.label46 = new Label(), "label46", "Policy identifier:", 0, 3, 140, 20);
			add(panelPolicies, this.tb_policyId = new TextBox(), "tb_policyId", null, 145, 0, 315, 22);
			add(panelPolicies, this.label47 = new Label(), "label47", "Hash algorithm:", 0, 33, 140, 20);
			add(panelPolicies, this.comboHashAlg = new ComboBox(), "comboHashAlg", null, 145, 30, 120, 22).DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboHashAlg.Items.AddRange(new object[] { "SHA-1", "SHA-256" });
			add(panelPolicies, this.label48 = new Label(), "label48", "Policy hash:", 0, 63, 140, 20);
			add(panelPolicies, this.tb_policyHValue = new TextBox(), "tb_policyHValue", null, 145, 60, 315, 22);
			add(panelPolicies, this.label49 = new Label(), "label49", "Policy URI:", 0, 93, 140, 20);
			add(panelPolicies, this.tb_policyURI = new TextBox(), "tb_policyURI", null, 145, 90, 315, 22);
			add(policFirma, this.label50 = new Label(), "label50", "Used in CAdES and PAdES signatures.", 20, 320, 320, 30);

			// advFirma
			add(advFirma, this.panel7 = new Panel(), "panel7", null, 20, 65, 465, 75);
			add(panel7, this.label37 = new Label(), "label37", "Hash algorithm of the signature:", 0, 0, 460, 20);
			add(panel7, this.sha1rb = new RadioButton(), "sha1rb", "SHA-1", 0, 25, 100, 22);
			add(panel7, this.sha256rb = new RadioButton(), "sha256rb", "SHA-256", 110, 25, 100, 22);
			add(panel7, this.sha384rb = new RadioButton(), "sha384rb", "SHA-384", 220, 25, 100, 22);
			add(panel7, this.sha512rb = new RadioButton(), "sha512rb", "SHA-512", 330, 25, 100, 22);
			add(panel7, this.label38 = new Label(), "label38", "SHA-1 is kept for older applications only.", 0, 52, 460, 20);
			add(advFirma, this.groupBox1 = new GroupBox(), "groupBox1", "PDF compatibility", 20, 145, 465, 112);
			add(groupBox1, this.cb_pkcs7sha1 = new CheckBox(), "cb_pkcs7sha1", "Use the adbe.pkcs7.sha1 filter (SHA-1 only)", 10, 18, 445, 22);
			add(groupBox1, this.label41 = new Label(), "label41", "For readers that only know this filter.", 30, 40, 420, 18);
			add(groupBox1, this.cb_compatPDFMixedFilter = new CheckBox(), "cb_compatPDFMixedFilter", "Detached signature with the digest attached", 10, 60, 445, 22);
			add(groupBox1, this.label42 = new Label(), "label42", "For readers that need the mixed filter.", 30, 82, 420, 18);
			add(advFirma, this.cb_xsigExtension = new CheckBox(), "cb_xsigExtension", "Save FacturaE signatures with the .xsig extension", 20, 265, 470, 22);
			add(advFirma, this.label43 = new Label(), "label43", "Otherwise they keep the .xml extension.", 40, 288, 450, 20);
			add(advFirma, this.label44 = new Label(), "label44", "These options apply to new signatures.", 20, 320, 320, 20);

			// servSello
			add(servSello, this.label18 = new Label(), "label18", "Server:", 20, 70, 120, 20);
			add(servSello, this.cb_listaServidores = new ComboBox(), "cb_listaServidores", null, 145, 67, 230, 22).DropDownStyle = ComboBoxStyle.DropDownList;
			add(servSello, this.button2 = new Button(), "button2", "Add / edit...", 385, 65, 105, 26);
			add(servSello, this.panel1 = new Panel(), "panel1", null, 20, 100, 470, 140);
			add(panel1, this.label33 = new Label(), "label33", "URL:", 0, 0, 120, 20);
			add(panel1, this.sURL = new Label(), "sURL", null, 125, 0, 340, 45);
			add(panel1, this.checkAuth = new CheckBox(), "checkAuth", "The server requires user and password", 0, 50, 460, 22).Enabled = false;
			add(panel1, this.label2 = new Label(), "label2", "User:", 0, 82, 120, 20);
			add(panel1, this.sUser = new TextBox(), "sUser", null, 125, 80, 200, 22).ReadOnly = true;
			add(panel1, this.label3 = new Label(), "label3", "Password:", 0, 112, 120, 20);
			add(panel1, this.sPass = new TextBox(), "sPass", null, 125, 110, 200, 22).ReadOnly = true;
			this.sPass.PasswordChar = '*';
			add(servSello, this.labeltsinfo = new Label(), "labeltsinfo", "The timestamp proves the date and time of the signature.", 20, 250, 470, 40);
			add(servSello, this.sURLOld = new TextBox(), "sURLOld", null, 20, 300, 200, 22).Visible = false;

			// textPdf
			add(textPdf, this.label4 = new Label(), "label4", "Reason:", 20, 75, 120, 20);
			add(textPdf, this.mPDF = new TextBox(), "mPDF", null, 145, 72, 340, 22);
			add(textPdf, this.label5 = new Label(), "label5", "Location:", 20, 105, 120, 20);
			add(textPdf, this.lPDF = new TextBox(), "lPDF", null, 145, 102, 340, 22);
			add(textPdf, this.label17 = new Label(), "label17", "Password to open protected PDF documents:", 20, 145, 460, 20);
			add(textPdf, this.passPDFBox = new TextBox(), "passPDFBox", null, 20, 168, 200, 22).PasswordChar = '*';

			// widgPdf
			add(widgPdf, this.showSign = new CheckBox(), "showSign", "Show the signature on the document", 20, 62, 470, 22);
			add(widgPdf, this.panelPDF = new Panel(), "panelPDF", null, 20, 88, 470, 195);
			add(panelPDF, this.label12 = new Label(), "label12", "Position:", 0, 3, 120, 20);
			add(panelPDF, this.positionsOp = new ComboBox(), "positionsOp", null, 125, 0, 200, 22).DropDownStyle = ComboBoxStyle.DropDownList;
			this.positionsOp.Items.AddRange(new object[] { "Bottom right#0", "Bottom left#1", "Bottom center#2", "Top right#3", "Top left#4",
				"Top center#5", "Left side#7", "Right side#8", "Advanced#6" });
			add(panelPDF, this.advPDFButton = new Button(), "advPDFButton", "Place...", 335, -1, 125, 26);
			add(panelPDF, this.label13 = new Label(), "label13", "Page:", 0, 33, 120, 20);
			add(panelPDF, this.pagePosBox = new ComboBox(), "pagePosBox", null, 125, 30, 200, 22).DropDownStyle = ComboBoxStyle.DropDownList;
			this.pagePosBox.Items.AddRange(new object[] { "First page", "Last page", "Specific page" });
			add(panelPDF, this.pageBox = new TextBox(), "pageBox", null, 335, 30, 60, 22);
			add(panelPDF, this.label22 = new Label(), "label22", "Field name:", 0, 63, 120, 20);
			add(panelPDF, this.fieldPDF_tb = new TextBox(), "fieldPDF_tb", null, 125, 60, 200, 22);
			add(panelPDF, this.label23 = new Label(), "label23", "Appearance:", 0, 93, 120, 20);
			add(panelPDF, this.pdfimageButton = new Button(), "pdfimageButton", "Configure appearance...", 125, 90, 200, 26);
			add(panelPDF, this.label51 = new Label(), "label51", "The field name is given to the signature field of the PDF.", 0, 125, 465, 20);
			add(panelPDF, this.label52 = new Label(), "label52", "With the advanced position the signature goes where you place it.", 0, 148, 465, 20);
			add(widgPdf, this.cb_forceValidPDFA = new CheckBox(), "cb_forceValidPDFA", "Keep PDF/A documents valid", 20, 290, 470, 22);
			add(widgPdf, this.cb_pdfTick = new CheckBox(), "cb_pdfTick", "Show the validity mark of the signature", 20, 313, 470, 22);

			// advPdf
			add(advPdf, this.cb_cancelSpecialPDF = new CheckBox(), "cb_cancelSpecialPDF", "Don't sign certified or protected PDF documents", 20, 70, 470, 22);
			add(advPdf, this.label54 = new Label(), "label54", "Signing them could invalidate the document.", 40, 93, 450, 20);
			add(advPdf, this.cb_autoRotate = new CheckBox(), "cb_autoRotate", "Rotate the text of tall signature boxes", 20, 120, 470, 22);
			add(advPdf, this.label55 = new Label(), "label55", "Applies to the advanced position.", 40, 143, 450, 20);
			add(advPdf, this.cb_allPages = new CheckBox(), "cb_allPages", "Show the visible signature on every page", 20, 170, 470, 22);
			add(advPdf, this.label56 = new Label(), "label56", "Otherwise it is shown on the chosen page only.", 40, 193, 450, 20);

			// dirOut
			add(dirOut, this.label8 = new Label(), "label8", "The signed files are saved in:", 20, 75, 460, 20);
			add(dirOut, this.textCarp = new TextBox(), "textCarp", null, 20, 98, 460, 22).ReadOnly = true;
			add(dirOut, this.confCarp = new Button(), "confCarp", "Choose folder...", 20, 130, 150, 28);
			add(dirOut, this.seeCarpet = new Button(), "seeCarpet", "Open folder", 180, 130, 150, 28);

			// modeOut
			add(modeOut, this.label16 = new Label(), "label16", "Name of the signed files:", 20, 65, 460, 20);
			add(modeOut, this.panel2 = new Panel(), "panel2", null, 20, 88, 470, 152);
			add(panel2, this.radioModeDefault = new RadioButton(), "radioModeDefault", "Default: name and signature type", 0, 0, 460, 22);
			add(panel2, this.radioModeSimple = new RadioButton(), "radioModeSimple", "Simple: same name as the original", 0, 24, 460, 22);
			add(panel2, this.radioModeAuthen = new RadioButton(), "radioModeAuthen", "Authenticated: name, signature type and signer", 0, 48, 460, 22);
			add(panel2, this.radioModeCustody = new RadioButton(), "radioModeCustody", "Custody: folder by date, time and transaction", 0, 72, 460, 22);
			add(panel2, this.radioModeCustom = new RadioButton(), "radioModeCustom", "Custom expression:", 0, 96, 460, 22);
			add(panel2, this.textExpression = new TextBox(), "textExpression", null, 20, 122, 440, 22);
			add(modeOut, this.label15 = new Label(), "label15", "%n name, %x extension, %f signed/stamped, %S subject, %N signer name, %D/%d date, %H/%h time, %I/%i transaction/signature id; \\ makes a folder.", 20, 245, 470, 60);

			// regAdv
			add(regAdv, this.enableLogSig = new CheckBox(), "enableLogSig", "Keep a log of the signatures", 20, 70, 470, 22);
			add(regAdv, this.label14 = new Label(), "label14", "Log file:", 20, 100, 460, 20);
			add(regAdv, this.rutaLogFirma = new TextBox(), "rutaLogFirma", null, 20, 123, 460, 22);

			// otherAdv
			add(otherAdv, this.label6 = new Label(), "label6", "Space reserved for the PDF signature (bytes):", 20, 75, 300, 20);
			add(otherAdv, this.csizeConf = new TextBox(), "csizeConf", null, 325, 72, 100, 22);
			add(otherAdv, this.label11 = new Label(), "label11", "Increase it if the signature does not fit in the PDF document.", 20, 105, 460, 40);

			add(this, this.applyBut = new Button(), "applyBut", "Apply", 200, 425, 97, 28);
			add(this, this.aceptaBut = new Button(), "aceptaBut", "Accept", 305, 425, 97, 28);
			add(this, this.cancelBut = new Button(), "cancelBut", "Cancel", 410, 425, 97, 28);

			foreach (Button b in resets) b.Click += new EventHandler(this.resetButton_Click);
			this.confCert.Click += new EventHandler(this.confCert_Click);
			this.verCerti.Click += new EventHandler(this.verCerti_Click);
			foreach (CheckBox cb in new CheckBox[] { cancRevCertBox, cancExpiredCertBox, useOnlySignPurposeBox, checkStart, activChecks,
				defNativ, cb_pdfTST, cb_facturae, usarServ, cancNoStamp, cancNoRevocBox, checkPadesBes, checkPadesLTV,
				cb_insertCommit, cb_insertPolicy, cb_pkcs7sha1, cb_compatPDFMixedFilter, cb_xsigExtension,
				showSign, cb_forceValidPDFA, cb_pdfTick, cb_cancelSpecialPDF, cb_autoRotate, cb_allPages, enableLogSig })
				cb.CheckedChanged += new EventHandler(this.checkBox_CheckedChanged);
			foreach (TextBox tb in new TextBox[] { timeCacheBox, tb_policyId, tb_policyHValue, tb_policyURI, mPDF, lPDF, passPDFBox,
				pageBox, fieldPDF_tb, rutaLogFirma, csizeConf })
				tb.TextChanged += new EventHandler(this.textBox_TextChanged);
			foreach (RadioButton rb in new RadioButton[] { basicSignRadio, onlyReferencesSigRadio, extendedSignRadio })
				rb.CheckedChanged += new EventHandler(this.cmsTypeRadio_CheckedChanged);
			foreach (RadioButton rb in new RadioButton[] { sha1rb, sha256rb, sha384rb, sha512rb })
				rb.CheckedChanged += new EventHandler(this.algRadio_CheckedChanged);
			foreach (RadioButton rb in new RadioButton[] { radioModeDefault, radioModeSimple, radioModeAuthen, radioModeCustody, radioModeCustom })
				rb.CheckedChanged += new EventHandler(this.modeRadio_CheckedChanged);
			this.comboHashAlg.SelectedIndexChanged += new EventHandler(this.comboHashAlg_SelectedIndexChanged);
			this.cb_listaServidores.SelectedIndexChanged += new EventHandler(this.cb_listaServidores_SelectedIndexChanged);
			this.button2.Click += new EventHandler(this.button2_Click);
			this.positionsOp.SelectedIndexChanged += new EventHandler(this.positionsOp_SelectedIndexChanged);
			this.pagePosBox.SelectedIndexChanged += new EventHandler(this.pagePosBox_SelectedIndexChanged);
			this.advPDFButton.Click += new EventHandler(this.advPDFButton_Click);
			this.pdfimageButton.Click += new EventHandler(this.pdfimageButton_Click);
			this.confCarp.Click += new EventHandler(this.confCarp_Click);
			this.seeCarpet.Click += new EventHandler(this.seeCarpet_Click);
			this.textExpression.Validating += new System.ComponentModel.CancelEventHandler(this.textExpression_Validating);

			// 
			// ConfiguratorPanels
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new Size(510, 460);
			this.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Name = "ConfiguratorPanels";
			this.ShowInTaskbar = false;
			this.Text = "ConfiguratorPanels";
			this.ResumeLayout(false);
		}
	}
}
