/*
 * A Windows Forms form whose tab pages edit a signing configuration: certificate choice and its
 * restrictions, CMS and PAdES format, signature policy, digest algorithm, timestamp servers, PDF
 * text, appearance and position, output folder and mode, signature log and other options. The
 * constructor receives the working objects sc_temp and fc_temp, the defaults sc_default and
 * fc_default, and the enableApply callback. Each panel has a static init method that loads its
 * controls from the working objects and a reset method that restores defaults, while the change
 * handlers copy edits straight back into the working objects and then call changed(). Timestamp
 * servers live in TsaByName while they are edited, and storeTSAServers writes them to fc_temp as a
 * new server group. Dialogs and message boxes use the owner form passed in as their parent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Org.Melrotor.MisaTo.Firma.Properties;
using Org.Melrotor.MisaTo.NortaRio.Revocation;

namespace Org.Melrotor.MisaTo.Firma
{
	public partial class ConfiguratorPanels : Form
	{
		//estó para guardar los datos del panel Sellado de tiempo
		private TSAServerData.GrupoServidores TsaServers;
		/// <summary>
		/// Utils instance that preloads the stored certificate (preLoadCert) and runs certificate
		/// selection (SelCertificate).
		/// </summary>
		private readonly Utils helper = new Utils();
		private string valoresTSA = "";
		/// <summary>
		/// Timestamp servers keyed by display name. It is filled from the configuration's server
		/// group, rebuilt by resetServSello and edited by button2_Click, and storeTSAServers turns
		/// it back into the group kept in fc_temp. Because names are the keys, two servers can't
		/// share a name.
		/// </summary>
		private Dictionary<string, TSAServerData> TsaByName = new Dictionary<string, TSAServerData>();
		/// <summary>
		/// Maps a positionsOp item index to the number that followed the last '#' in that item's
		/// original text. asociateEnumPositions fills it once, in the constructor.
		/// </summary>
		private readonly Dictionary<int, int> asocPositions = new Dictionary<int, int>();
		#region Configuracion
		/// <summary>
		/// sc_temp and fc_temp are the configuration being edited, and every handler writes into
		/// them directly. Both stay null with the parameterless constructor, which is why the
		/// handlers return early on a null sc_temp.
		/// </summary>
		private API_Firma.SignConfig sc_temp;
		private FirmaConfiguration fc_temp;
		/// <summary>
		/// Called by changed() after each edit so the owner can enable its Apply button; it is null
		/// with the parameterless constructor.
		/// </summary>
		private PluginBase.Delegates.Proc enableApply;
		/// <summary>
		/// sc_default and fc_default supply the values for every reset method and the certificate
		/// name shown when none is selected. This class reads them but never assigns their fields.
		/// </summary>
		private API_Firma.SignConfig sc_default;
		private FirmaConfiguration fc_default;
		/// <summary>
		/// Owner form: the parent of every dialog and message box opened here. initShowSelCert
		/// checks its visibility, and the position dialog casts it to Configurator to find the
		/// first PDF.
		/// </summary>
		private System.Windows.Forms.Form me;
		#endregion

		#region Controles
		private IContainer components;
		private Button aceptaBut;
		private Button cancelBut;
		private TabPage selCert;
		private TabPage textPdf;
		private TabPage servSello;
		private Label labeltsinfo;
		private TextBox sURLOld;
		private Label label3;
		private TextBox sPass;
		private Label label2;
		private TextBox sUser;
		private Label label4;
		private TextBox mPDF;
		private Label label5;
		private TextBox lPDF;
		private PictureBox pictureBox2;
		private PictureBox pictureBox1;
		private TextBox nameCert;
		private Label label7;
		private Button verCerti;
		private Button confCert;
		private PictureBox pictureBox3;
		private TabPage dirOut;
		private TextBox textCarp;
		private Label label8;
		private Button confCarp;
		private Button restabCarp;
		private PictureBox pictureBox4;
		private TabPage otherAdv;
		private PictureBox pictureBox5;
		private Button resetDefPDF;
		private Button resetDefTS;
		private Label label6;
		private TextBox csizeConf;
		private Label label10;
		private Button restabAdvanced;
		private CheckBox checkAuth;
		private Button seeCarpet;
		private Label label11;
		private TabPage widgPdf;
		private CheckBox showSign;
		private Label label12;
		private ComboBox positionsOp;
		private Button resetDefApp;
		private Label label13;
		private PictureBox pictureBox6;
		private TabPage modeOut;
		private TabPage regAdv;
		private CheckBox enableLogSig;
		private Button resetDefSigLog;
		private TextBox rutaLogFirma;
		private Label label14;
		private PictureBox pictureBox7;
		private Panel panel2;
		private Button resetDefOutMode;
		private Label label15;
		private PictureBox pictureBox8;
		private RadioButton radioModeCustom;
		private RadioButton radioModeCustody;
		private RadioButton radioModeAuthen;
		private RadioButton radioModeSimple;
		private TextBox textExpression;
		private Label label16;
		private RadioButton radioModeDefault;
		private Label label17;
		private TextBox passPDFBox;
		private Button applyBut;
		private TabPage formFirma;
		private PictureBox pictureBox9;
		private Panel panel3;
		private RadioButton basicSignRadio;
		private RadioButton extendedSignRadio;
		private Label label19;
		private RadioButton onlyReferencesSigRadio;
		private ComboBox pagePosBox;
		private TextBox pageBox;
		private Button advPDFButton;
		private Label label22;
		private Button pdfimageButton;
		private Panel panelPDF;
		private Label label23;
		internal TabControl tabContainer;
		private Label label9;
		private Button button2;
		private ComboBox cb_listaServidores;
		private Label sURL;
		private Panel panel1;
		private Label label18;
		private Panel panel4;
		private TabPage prefFirma;
		private TabPage resCert;
		private CheckBox cancRevCertBox;
		private CheckBox useOnlySignPurposeBox;
		private Label label21;
		private TextBox timeCacheBox;
		private Label label20;
		private CheckBox checkStart;
		private CheckBox activChecks;
		private CheckBox cancExpiredCertBox;
		private CheckBox defNativ;
		private CheckBox usarServ;
		private CheckBox cancNoRevocBox;
		private CheckBox cancNoStamp;
		private Label label24;
		private Button restabBut;
		private Button resetSigOpt;
		private Label label25;
		private Panel panel5;
		private RadioButton radioButton1;
		private RadioButton radioButton2;
		private RadioButton radioButton3;
		private Label label26;
		private Panel panel6;
		private RadioButton radioButton4;
		private RadioButton radioButton6;
		private Label label27;
		private RadioButton radioButton5;
		private Button button1;
		private Button button3;
		private Label label28;
		private Label label29;
		private Label label30;
		private Label label32;
		private Label label31;
		private Label label33;
		private Label label34;
		private Label label35;
		private TabPage advFirma;
		private Label label36;
		private Panel panel7;
		private Label label37;
		private Label label38;
		private RadioButton sha512rb;
		private RadioButton sha384rb;
		private RadioButton sha256rb;
		private RadioButton sha1rb;
		private Button button4;
		private PictureBox pictureBox10;
		private PictureBox pictureBox11;
		private PictureBox pictureBox12;
		private Label label1;
		private CheckBox checkPadesBes;
		private Label label40;
		private Label label39;
		private GroupBox groupBox1;
		private Label label41;
		private CheckBox cb_pkcs7sha1;
		private Label label42;
		private CheckBox cb_compatPDFMixedFilter;
		private CheckBox cb_pdfTST;
		private Label label43;
		private Label label44;
		private TabPage policFirma;
		private PictureBox pictureBox13;
		private Label label45;
		private Panel panelCommits;
		private CheckBox cb_insertCommit;
		private Label label46;
		private Label label47;
		private TextBox tb_policyId;
		private Label label49;
		private Label label48;
		private Label label50;
		private TextBox tb_policyURI;
		private TextBox tb_policyHValue;
		private CheckBox cb_insertPolicy;
		private Button button5;
		private Panel panelPolicies;
		private PictureBox pB_origin;
		private PictureBox pB_delivery;
		private PictureBox pB_receipt;
		private PictureBox pB_creation;
		private PictureBox pB_approval;
		private PictureBox pB_sender;
		private ToolTip toolTipOrigin;
		private ToolTip toolTipReceipt;
		private ToolTip toolTipDelivery;
		private ToolTip toolTipSender;
		private ToolTip toolTipApproval;
		private ToolTip toolTipCreation;
		private ComboBox comboHashAlg;
		private RadioButton rb_receipt;
		private RadioButton rb_origin;
		private RadioButton rb_delivery;
		private RadioButton rb_approval;
		private RadioButton rb_sender;
		private RadioButton rb_creation;
		private Label label52;
		private TextBox fieldPDF_tb;
		private Label label51;
		private CheckBox cb_facturae;
		private TabPage advPdf;
		private CheckBox cb_pdfTick;
		private Label label53;
		private CheckBox cb_forceValidPDFA;
		private PictureBox pictureBox14;
		private Label label54;
		private Button resetAdvPDFbutton;
		private CheckBox cb_cancelSpecialPDF;
		private CheckBox checkPadesLTV;
		private Label label55;
		private Label label56;
		private CheckBox cb_xsigExtension;
		private CheckBox cb_autoRotate;
		private CheckBox cb_allPages;
		#endregion

		/// <summary>
		/// Builds the controls without any configuration, so sc_temp, fc_temp and enableApply stay
		/// null and the change handlers do nothing.
		/// </summary>
		public ConfiguratorPanels() {
			this.InitializeComponent();
			Lang.changeFormLang(this);
			// Runs before Lang.changeComboBox, so that call sees items already stripped of their
			// '#n' suffix.
			this.asociateEnumPositions( this.positionsOp, this.asocPositions );
			Lang.changeComboBox( this.positionsOp );
			Lang.changeComboBox( this.pagePosBox );
		}
		/// <summary>
		/// Keeps references to the working and default configurations, then localizes and prepares
		/// the combos in the same order as the parameterless constructor.
		/// </summary>
		public ConfiguratorPanels(Form me, API_Firma.SignConfig sc, FirmaConfiguration fc, PluginBase.Delegates.Proc enableApply,API_Firma.SignConfig sc_def, FirmaConfiguration fc_def) {
			this.InitializeComponent();
			this.me = me;
			this.sc_temp = sc;
			this.fc_temp = fc;
			this.sc_default = sc_def;
			this.fc_default = fc_def;

			this.enableApply = enableApply;

			Lang.changeFormLang(this);
			this.asociateEnumPositions( this.positionsOp, this.asocPositions );
			Lang.changeComboBox( this.positionsOp );
			Lang.changeComboBox( this.pagePosBox );
		}
		/// <summary>
		/// Reverse lookup of asocPositions: returns the combo index whose stored number equals pos,
		/// taking the first match in the dictionary's enumeration. For example, with {0→4, 1→2},
		/// pos 2 gives 1.
		/// </summary>
		internal int getAsociateIndexForPosition(int pos){
			foreach(KeyValuePair<int,int> entry in this.asocPositions) {
			    if(entry.Value == pos){
			    	return entry.Key;
			    }
			}
			// A pos held by no entry, including when no item carried a '#n' suffix, falls back to
			// index 0.
			return 0;
		}
		//asocia los valores del objeto de enumeracion con los indices de el combo de opciones de posicion de la firma
		internal void asociateEnumPositions(ComboBox combo, Dictionary<int,int> assoc) {
			if(combo.Items == null) return;
			if(combo.Items.Count<=0) return;
			// Walks every string item and finds its last '#'. When the text after that '#' parses
			// as an int, it records item index → that int and replaces the item with the text
			// before the '#'. Example: item 3 "Bottom left#6" becomes "Bottom left" and
			// asocPositions[3] = 6. An item without '#', or with a non-numeric tail such as "A#b",
			// is left unchanged and gets no entry.
			for(int i=0; i<combo.Items.Count; i++) {
				if(combo.Items[i]!=null && combo.Items[i]is string){
					string chain = combo.Items[i].ToString();

					int literalIndex = -1;
					// Each pass searches from just after the previous hit, so the loop ends
					// holding the last '#'. Any earlier '#' stays inside the literal.
					while(true){
						int tempIndex = chain.IndexOf('#', (literalIndex<0) ? 0 : literalIndex+1);
						if(tempIndex==-1){
							break;
						}
						literalIndex = tempIndex;
					}
					if(literalIndex != -1){
						string literal = chain.Substring(0, literalIndex);
						int index = 0;
						bool isNum = Int32.TryParse(chain.Substring(literalIndex+1), out index);
						if(isNum){
							assoc.Add(i, index);
							combo.Items[i] = literal;
						}
					}
				}
			}

		}

		#region Panel de certificados
		/// <summary>
		/// Shows the certificate's name on green with viewing enabled only when the configuration
		/// has a certificate section and fc_temp holds the certificate info. Otherwise it shows the
		/// default certificate's name on yellow. Like every static init method here, it takes the
		/// form as object and casts it back.
		/// </summary>
		internal static void initSelCert( object myRef ) {
		    ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			if( config.sc_temp.certConfig != null && config.fc_temp.infoCert != null ) {
				config.nameCert.Text = Lang.getString(config.fc_temp.infoCert.getSName());
				config.nameCert.BackColor = System.Drawing.Color.FromArgb( 220, 255, 220 );
				config.verCerti.Enabled = true;
			} else {
				config.nameCert.Text = Lang.getString(config.fc_default.infoCert.getSName());
				config.nameCert.BackColor = System.Drawing.Color.LightYellow;
				config.verCerti.Enabled = false;
			}
		}
		/// <summary>
		/// Preloads the stored certificate without remote checks, but only while the owner form is
		/// not visible.
		/// </summary>
		internal static void initShowSelCert( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			if( !config.me.Visible ) {
				config.initShowSelCert(false);
			}
		}
		/// <summary>
		/// Preloads again, this time with remote checks, and only when checking on start is enabled
		/// in fc_temp.
		/// </summary>
		internal static void initShowSelCertAfter( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			if( config.fc_temp.checkOnStart ) {
				config.initShowSelCert(true);
			}
		}
		/// <summary>
		/// preLoadCert's result replaces the certificate manager. A null result shows the default
		/// name on yellow and disables viewing; any other result shows fc_temp's certificate name
		/// on green.
		/// </summary>
		internal void initShowSelCert(Boolean checkRemote) {
			ConfiguratorPanels config = this;
		    config.sc_temp.certConfig.mgr = config.helper.preLoadCert( config.fc_temp,config.me, checkRemote );
			if( config.sc_temp.certConfig.mgr == null ) {
				config.nameCert.Text = Lang.getString(config.fc_default.infoCert.getSName());
				config.nameCert.BackColor = System.Drawing.Color.LightYellow;
				config.verCerti.Enabled = false;
			} else {
				config.nameCert.Text = Lang.getString(config.fc_temp.infoCert.getSName());
				config.nameCert.BackColor = System.Drawing.Color.FromArgb( 220, 255, 220 );
				config.verCerti.Enabled = true;
			}
		}
		/// <summary>
		/// Copies the default manager and the default certificate info references into the working
		/// configuration, then gives the panel the "no certificate" look.
		/// </summary>
		internal void resetSelCert() {
			sc_temp.certConfig.mgr = sc_default.certConfig.mgr;
			fc_temp.infoCert = fc_default.infoCert;
			this.nameCert.Text = Lang.getString(fc_default.infoCert.getSName());
			this.verCerti.Enabled = false;
			this.nameCert.BackColor = System.Drawing.Color.LightYellow;
		}
		#endregion

		#region Panel de restricciones
		/// <summary>
		/// When the configuration has no certificate section, nothing is loaded and the controls
		/// keep their designed state.
		/// </summary>
		internal static void initResCert( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			if( config.sc_temp.certConfig != null ) {
				config.cancRevCertBox.Checked = config.sc_temp.certConfig.cancelIfCertRevoked;
				config.cancExpiredCertBox.Checked = config.sc_temp.certConfig.cancelIfCertExpired;
				config.useOnlySignPurposeBox.Checked = config.sc_temp.certConfig.cancelIfBadPurpose;
				config.checkStart.Checked = config.fc_temp.checkOnStart;
				config.activChecks.Checked = config.fc_temp.onlineChecksOnCertSel;
				config.timeCacheBox.Text = config.fc_temp.timeCache.ToString();
			}
		}
		/// <summary>
		/// Only the cache time is written into fc_temp here. The checkbox defaults reach the
		/// configuration only when checkBox_CheckedChanged runs for those boxes.
		/// </summary>
		internal void resetResCert() {
			this.cancRevCertBox.Checked = sc_default.certConfig.cancelIfCertRevoked;
			this.cancExpiredCertBox.Checked = sc_default.certConfig.cancelIfCertExpired;
			this.useOnlySignPurposeBox.Checked = sc_default.certConfig.cancelIfBadPurpose;
			this.checkStart.Checked = fc_default.checkOnStart;
			this.activChecks.Checked = fc_default.onlineChecksOnCertSel;
			this.timeCacheBox.Text = fc_default.timeCache.ToString();
			fc_temp.timeCache = fc_default.timeCache;
		}
		#endregion

		#region Panel de Formato de firma
		internal static void initFormFirma( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.setCmsTypeRadioButtons( config.sc_temp.cmstype );
		}
		internal void resetFormFirma() {
			sc_temp.cmstype = sc_default.cmstype;
			setCmsTypeRadioButtons(sc_temp.cmstype);
		}
		/// <summary>
		/// Maps the CMS type to one of three radios: BES to basic, C to references only, XL to
		/// extended.
		/// </summary>
		internal void setCmsTypeRadioButtons(API_Firma.CMSType t){
			switch( t ) {
				case API_Firma.CMSType.CAdES_BES:
					this.basicSignRadio.Checked = true;
					break;
				case API_Firma.CMSType.CAdES_C:
					this.onlyReferencesSigRadio.Checked = true;
					break;
				case API_Firma.CMSType.CAdES_XL:
					this.extendedSignRadio.Checked = true;
					break;
				// Any unknown CMS type is shown as the extended form, the same as CAdES_XL.
				default:
					this.extendedSignRadio.Checked = true;
					break;
			}
		}
		#endregion
		#region Panel de Preferencias de firma
		/// <summary>
		/// The PAdES type drives two checkboxes: CMS leaves both unchecked, BES checks only the BES
		/// box, and LTV checks both.
		/// </summary>
		internal static void initPrefFirma( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.defNativ.Checked = config.fc_temp.usePDF_Sign_ByDefault;
			config.usarServ.Checked = config.sc_temp.timeStampConfig.useTS;
			config.cancNoRevocBox.Checked = config.sc_temp.certConfig.cancelIfNoRevocation;
			config.cancNoStamp.Checked = config.sc_temp.timeStampConfig.cancelIfBadTimeStamp;
			// PAdES LTV can only be chosen on top of a non-basic PAdES type, so its checkbox is
			// disabled for CMS.
			config.checkPadesLTV.Enabled = config.sc_temp.pdfConfig.Type != API_Firma.PdfConfig.PAdESType.CMS;
			config.checkPadesLTV.Checked = config.sc_temp.pdfConfig.Type == API_Firma.PdfConfig.PAdESType.LTV;
			config.checkPadesBes.Checked= (config.sc_temp.pdfConfig.Type != API_Firma.PdfConfig.PAdESType.CMS);
			config.cb_pdfTST.Checked = config.fc_temp.usePDF_TS_ByDefault;
			config.cb_facturae.Checked = config.fc_temp.useFacturaE_Sign_XML;
		}
		/// <summary>
		/// Mirrors initPrefFirma using the defaults, and like resetResCert it writes only to the
		/// controls.
		/// </summary>
		internal void resetPrefFirma() {
			defNativ.Checked = fc_default.usePDF_Sign_ByDefault;
			usarServ.Checked = sc_default.timeStampConfig.useTS;
			cancNoRevocBox.Checked = sc_default.certConfig.cancelIfNoRevocation;
			cancNoStamp.Checked = sc_default.timeStampConfig.cancelIfBadTimeStamp;
			checkPadesLTV.Enabled = sc_default.pdfConfig.Type != API_Firma.PdfConfig.PAdESType.CMS;
			checkPadesLTV.Checked = sc_default.pdfConfig.Type == API_Firma.PdfConfig.PAdESType.LTV;
			checkPadesBes.Checked = (sc_default.pdfConfig.Type != API_Firma.PdfConfig.PAdESType.CMS);
			cb_pdfTST.Checked = fc_default.usePDF_TS_ByDefault;
			cb_facturae.Checked = fc_default.useFacturaE_Sign_XML;
		}
		#endregion

		#region Panel de Firma con Politica
		/// <summary>
		/// Each panel's Enabled follows its checkbox, so the commitment radios and the policy
		/// fields can be edited only while inserting them is switched on.
		/// </summary>
		internal static void initPolicFirma(object myRef) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.cb_insertCommit.Checked = config.sc_temp.policyConfig.enableCommitment;
			config.panelCommits.Enabled = config.cb_insertCommit.Checked;
			config.setUpCheckedCommit(config.sc_temp.policyConfig.signerCommit);
			config.tb_policyId.Text = config.sc_temp.policyConfig.policyData.policyId;
			// The hash algorithm's enum value is used directly as the combo index, so the combo's
			// items must stay in PolicyHashAlg order. comboHashAlg_SelectedIndexChanged casts back
			// the same way.
			config.comboHashAlg.SelectedIndex = (int) config.sc_temp.policyConfig.policyData.policyHashAlg;
			config.tb_policyHValue.Text = config.sc_temp.policyConfig.policyData.policyHashValue;
			config.tb_policyURI.Text = config.sc_temp.policyConfig.policyData.policyUri;
			config.cb_insertPolicy.Checked = config.sc_temp.policyConfig.enablePolicy;
			config.panelPolicies.Enabled = config.cb_insertPolicy.Checked;

			// The six tooltips are set on their info pictures each time the panel is initialized,
			// with their texts translated through Lang.
			String origin = Lang.getString("The signer recognizes to have created, approved, and sent the message.");
			config.toolTipOrigin.SetToolTip(config.pB_origin, origin);
			String receipt = Lang.getString("The signer recognizes to have received the content of the message.");
			config.toolTipReceipt.SetToolTip(config.pB_receipt, receipt);
			String delivery = Lang.getString("The TSP providing that indication has delivered a message in a local store accessible to the recipient of the message.");
			config.toolTipDelivery.SetToolTip(config.pB_delivery, delivery);
			String sender = Lang.getString("The entity providing that indication has sent the message (but not necessarily created it).");
			config.toolTipSender.SetToolTip(config.pB_sender, sender);
			String approval = Lang.getString("The signer has approved the content of the message.");
			config.toolTipApproval.SetToolTip(config.pB_approval, approval);
			String creation = Lang.getString("The signer has created the message (but not necessarily approved, nor sent it).");
			config.toolTipCreation.SetToolTip(config.pB_creation, creation);
		}
		/// <summary>
		/// Selecciona el radio por defecto dependiendo de la configuración de la firma
		/// </summary>
		/// <param name="signerCommit">commit actual en la configuracion de la política</param>
		private void setUpCheckedCommit(SignerCommitments signerCommit) {
			// All six radios are cleared first, so a commitment matching no case leaves none
			// selected rather than a stale one.
			rb_origin.Checked = false;
			rb_receipt.Checked = false;
			rb_delivery.Checked = false;
			rb_sender.Checked = false;
			rb_creation.Checked = false;
			rb_approval.Checked = false;
			switch(signerCommit) {
				case SignerCommitments.proofOfOrigin:
					rb_origin.Checked = true;
					break;
				case SignerCommitments.proofOfReceipt:
					rb_receipt.Checked = true;
					break;
				case SignerCommitments.proofOfDelivery:
					rb_delivery.Checked = true;
					break;
				case SignerCommitments.proofOfSender:
					rb_sender.Checked = true;
					break;
				case SignerCommitments.proofOfApproval:
					rb_approval.Checked = true;
					break;
				case SignerCommitments.proofOfCreation:
					rb_creation.Checked = true;
					break;
			}
		}


		/// <summary>
		/// Writes each default both into sc_temp and into its control, so the policy data is
		/// restored even if no change handler runs for the controls.
		/// </summary>
		internal void resetPolicFirma() {
			sc_temp.policyConfig.enableCommitment = sc_default.policyConfig.enableCommitment;
			this.cb_insertCommit.Checked= sc_default.policyConfig.enableCommitment;
			this.panelCommits.Enabled = this.cb_insertCommit.Checked;
			sc_temp.policyConfig.signerCommit = sc_default.policyConfig.signerCommit;
			this.setUpCheckedCommit(sc_temp.policyConfig.signerCommit );
			sc_temp.policyConfig.enablePolicy = sc_default.policyConfig.enablePolicy;
			this.cb_insertPolicy.Checked=sc_default.policyConfig.enablePolicy;
			this.panelPolicies.Enabled = this.cb_insertPolicy.Checked;

			sc_temp.policyConfig.policyData.policyId = sc_default.policyConfig.policyData.policyId;
			this.tb_policyId.Text = sc_default.policyConfig.policyData.policyId;
			sc_temp.policyConfig.policyData.policyHashAlg = sc_default.policyConfig.policyData.policyHashAlg;
			this.comboHashAlg.SelectedIndex = (int)sc_default.policyConfig.policyData.policyHashAlg;
			sc_temp.policyConfig.policyData.policyHashValue = sc_default.policyConfig.policyData.policyHashValue;
			this.tb_policyHValue.Text = sc_default.policyConfig.policyData.policyHashValue;
			sc_temp.policyConfig.policyData.policyUri = sc_default.policyConfig.policyData.policyUri;
			this.tb_policyURI.Text = sc_default.policyConfig.policyData.policyUri;
		}
		#endregion

		#region Panel de Configuracion avanzada
		/// <summary>
		/// The algorithm radios are set before setCheckedFilterAdobe because that method reads
		/// sha1rb to decide whether the PKCS#7 SHA-1 option applies.
		/// </summary>
		internal static void initAdvFirma( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.setAlgTypeRadioButtons( config.sc_temp.signAlgorithm );
			config.setCheckedFilterAdobe();
			config.setCheckedMixedAdobe();
			config.cb_xsigExtension.Checked = config.sc_temp.genericConfig.useXsig_FacturaE;
		}
		/// <summary>
		/// Restores the four stored values first, then refreshes the controls from sc_temp in the
		/// same order initAdvFirma uses.
		/// </summary>
		internal void resetAdvFirma() {
			sc_temp.signAlgorithm = sc_default.signAlgorithm;
			sc_temp.pdfConfig.pkcs7sha1 = sc_default.pdfConfig.pkcs7sha1;
			sc_temp.pdfConfig.attachDigestOnDetached = sc_default.pdfConfig.attachDigestOnDetached;
			sc_temp.genericConfig.useXsig_FacturaE = sc_default.genericConfig.useXsig_FacturaE;
			this.cb_xsigExtension.Checked = sc_temp.genericConfig.useXsig_FacturaE;
			setAlgTypeRadioButtons(sc_temp.signAlgorithm);
			setCheckedFilterAdobe();
			setCheckedMixedAdobe();
		}
		/// <summary>
		/// Matching is exact and case-sensitive, so any other string, including "sha256" or null,
		/// selects the SHA-1 radio.
		/// </summary>
		internal void setAlgTypeRadioButtons(String alg) {
			switch( alg ) {
				case "SHA1":
					this.sha1rb.Checked = true;
					break;
				case "SHA256":
					this.sha256rb.Checked = true;
					break;
				case "SHA384":
					this.sha384rb.Checked = true;
					break;
				case "SHA512":
					this.sha512rb.Checked = true;
					break;
				default:
					this.sha1rb.Checked = true;
					break;
			}
		}
		/// <summary>
		/// The PKCS#7 SHA-1 option is offered only with SHA-1. Example: with pkcs7sha1 stored as
		/// true and SHA256 chosen, the box is disabled and unchecked, yet the stored flag stays
		/// true because checkBox_CheckedChanged ignores the box while it is disabled. Choosing
		/// SHA-1 again re-checks it.
		/// </summary>
		internal void setCheckedFilterAdobe() {
			cb_pkcs7sha1.Enabled = sha1rb.Checked;
			cb_pkcs7sha1.Checked = sc_temp.pdfConfig.pkcs7sha1 && cb_pkcs7sha1.Enabled;
		}
		internal void setCheckedMixedAdobe() {
			cb_compatPDFMixedFilter.Checked = sc_temp.pdfConfig.attachDigestOnDetached;
		}
		#endregion

		#region Panel de Configuracion Sellado de Tiempo
		/// <summary>
		/// When the migrateTSA setting is on, Principal.MigrateTimeStamp runs before the server
		/// group is read from fc_temp. After that, TsaServers points to the same group object as
		/// fc_temp, and TsaByName is replaced by that group's list.
		/// </summary>
		internal static void initServSello(object myRef) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			if(Settings.Default.migrateTSA==true) {
				Principal.MigrateTimeStamp();
			}
			config.TsaServers = config.fc_temp.TSAServers;
			config.TsaByName = config.TsaServers.getListaServidores();
			config.FillComboTSA();
		}
		/// <summary>
		/// Once the warning is accepted, the dictionary holds only the servers
		/// SystemTSA.initSystemTSA rebuilds, each keyed by its Nombre. User servers are dropped,
		/// and the combo is refilled from the new list.
		/// </summary>
		internal void resetServSello() {
			DialogResult dr = MessageBox.Show(Lang.getString("This option erases all the timestamps servers introduced by the user, remaining only the TSA included by default in MisaTo. Do you want to continue?"),Lang.getString("Warning"), MessageBoxButtons.OKCancel);
			if(dr.Equals(DialogResult.Cancel)) return;
			this.TsaByName.Clear();
			SystemTSA.initSystemTSA();
			foreach( TSAServerData tsa in SystemTSA.listaSystemTSA ) {
				this.TsaByName.Add( tsa.Nombre, tsa );
			};
			FillComboTSA();
			this.valoresTSA= "";
		}

		/// <summary>
		/// Generar el combo con los datos del serializado
		/// </summary>
		private void FillComboTSA() {
			cb_listaServidores.Items.Clear();

			// The fields are cleared so that a system server, for which FillTSAValue writes only
			// the URL label, shows no leftover user or password.
			sURL.Text = "";
			sUser.Text = "";
			sPass.Text = "";

			// Names are shown sorted with the default string comparer, so combo index i always
			// corresponds to ltemp[i].
			List<string> ltemp = new List<string>();
			foreach(KeyValuePair<string,TSAServerData> entry in this.TsaByName) {
					ltemp.Add(entry.Key);
			}
			ltemp.Sort();

			// Selects the first server whose uniq equals the active server's. If none matches, it
			// selects the system default TSA by name, and if there is no default name, the first
			// sorted name. Example: names C, A, B with C active are listed as A, B, C and index 2
			// is selected.
			int index = 0;
			bool application_tsa_found = false;
			foreach( string str in ltemp ) {
				TSAServerData tsa = this.TsaByName[str];
				cb_listaServidores.Items.Add(str );
				if( tsa.uniq == TsaServers.TsaActive.uniq && !application_tsa_found ) {
					application_tsa_found = true;
					this.FillTSAValue( tsa );
					cb_listaServidores.SelectedIndex = index;
				}
				index++;
			}
			if( !application_tsa_found ) {
				string tsa_name = SystemTSA.getDefaultTSAName();
				if( !Utils.isEmpty( tsa_name ) ) {
					this.FillTSAValue( this.TsaByName[tsa_name] );
					cb_listaServidores.SelectedIndex = ltemp.IndexOf( tsa_name );
				} else {
					string firstTSAName = ltemp[0];
					this.FillTSAValue( this.TsaByName[firstTSAName] );
					cb_listaServidores.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// A user server shows its URL, credentials and authentication flag. For a system server, a
		/// fixed translated description takes the URL's place and the other fields are left as they
		/// are.
		/// </summary>
		private void FillTSAValue( TSAServerData tsa ) {
			if( !tsa.DeSistema ) {
				sURL.Text = tsa.Url;
				sUser.Text = tsa.Usuario;
				sPass.Text = tsa.Password;
				checkAuth.Checked = tsa.Autenticado;
			} else {
				sURL.Text = Lang.getString("Timestamp service of a trusted Timestamp Authority (TSA) provided for MisaTo");
			}
		}


		#endregion

		#region AparienciaPDF
		internal static void initTextPdf( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.mPDF.Text = config.sc_temp.pdfConfig.reason;
			config.lPDF.Text = config.sc_temp.pdfConfig.location;
			config.passPDFBox.Text = config.sc_temp.pdfConfig.pass4PDF;
		}
		internal void resetTextPdf() {
			sc_temp.pdfConfig.reason = sc_default.pdfConfig.reason;
			mPDF.Text = sc_temp.pdfConfig.reason;
			sc_temp.pdfConfig.location = sc_default.pdfConfig.location;
			this.lPDF.Text = sc_temp.pdfConfig.location;
			sc_temp.pdfConfig.pass4PDF = sc_default.pdfConfig.pass4PDF;
			this.passPDFBox.Text = sc_temp.pdfConfig.pass4PDF;
		}
		/// <summary>
		/// The position goes through the reverse lookup of asocPositions, while the Page value cast
		/// to int is used directly as the pagePosBox index, so that combo's items must follow the
		/// page enum's order. The two update calls then enable the advanced-position button and the
		/// page box for the values just loaded.
		/// </summary>
		internal static void initWidgPdf( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.showSign.Checked = config.sc_temp.pdfConfig.showStampSign;
			config.panelPDF.Enabled = config.showSign.Checked;
			config.cb_forceValidPDFA.Checked = config.sc_temp.pdfConfig.forceValidPDFA;
			config.cb_pdfTick.Checked = config.sc_temp.pdfConfig.validityCheck;
			config.positionsOp.SelectedIndex = config.getAsociateIndexForPosition( (int)config.sc_temp.pdfConfig.Position );
			config.pagePosBox.SelectedIndex = (int)config.sc_temp.pdfConfig.Page;
			config.pageBox.Text = config.sc_temp.pdfConfig.pageSpecific.ToString();
			config.update_advPDFButton();
			config.update_advPagePos();
			config.fieldPDF_tb.Text = config.sc_temp.pdfConfig.namefield;
		}
		internal void resetWidgPdf() {
			// The appearance and the advanced position go back to the defaults too, since both are
			// set from this panel.
			API_Firma.PdfConfig pc = sc_temp.pdfConfig, def = sc_default.pdfConfig;
			pc.showStampSign = def.showStampSign;
			pc.forceValidPDFA = def.forceValidPDFA;
			pc.validityCheck = def.validityCheck;
			pc.Position = def.Position;
			pc.Page = def.Page;
			pc.pageSpecific = def.pageSpecific;
			pc.namefield = def.namefield;
			pc.imagePath = def.imagePath;
			pc.excludeDateTime = def.excludeDateTime;
			pc.onlyImage = def.onlyImage;
			pc.textInImg = def.textInImg;
			pc.hasCustomText = def.hasCustomText;
			pc.customText = def.customText;
			pc.positionType = def.positionType;
			pc.cornerDocument = def.cornerDocument;
			pc.cornerSignature = def.cornerSignature;
			pc.x = def.x;
			pc.y = def.y;
			pc.w = def.w;
			pc.h = def.h;
			// initWidgPdf rereads every control of the panel from the restored pdfConfig,
			// including the enabled state of the advanced-position button and the page box.
			initWidgPdf(this);
		}
		/// <summary>
		/// The rectangle can be placed by hand only for the advanced position.
		/// </summary>
		internal void update_advPDFButton() {
			advPDFButton.Enabled = sc_temp.pdfConfig.Position == API_Firma.PdfConfig.sigPosition.ADVANCED;
		}
		/// <summary>
		/// The page number is typed only for a specific page.
		/// </summary>
		internal void update_advPagePos() {
			pageBox.Enabled = sc_temp.pdfConfig.Page == API_Firma.PdfConfig.sigPage.Position.SPECIFIC;
		}
		/// <summary>
		/// Returns on a null sc_temp and on index -1, which a cleared selection produces. Example:
		/// selecting item 2 with asocPositions[2] = 5 stores getSigPos(5), while selecting an item
		/// with no entry at index 2 stores getSigPos(2).
		/// </summary>
		private void positionsOp_SelectedIndexChanged(object sender, EventArgs e) {
			if( sc_temp == null || positionsOp.SelectedIndex < 0 ) return;
			int pos;
			// Items without a "#n" value keep their index as the position.
			if( !asocPositions.TryGetValue(positionsOp.SelectedIndex, out pos) ) pos = positionsOp.SelectedIndex;
			sc_temp.pdfConfig.Position = API_Firma.PdfConfig.getSigPos(pos);
			update_advPDFButton();
			changed();
		}
		private void pagePosBox_SelectedIndexChanged(object sender, EventArgs e) {
			if( sc_temp == null || pagePosBox.SelectedIndex < 0 ) return;
			// sigPage.getPosition turns the combo index into the page setting; the page box is
			// then enabled only for a specific page.
			sc_temp.pdfConfig.Page = API_Firma.PdfConfig.sigPage.getPosition(pagePosBox.SelectedIndex);
			update_advPagePos();
			changed();
		}
		/// <summary>
		/// Shows the first page of the first PDF to sign (or a blank page of the configured size)
		/// and keeps the rectangle the user draws on it as the advanced position.
		/// </summary>
		private void advPDFButton_Click(object sender, EventArgs e) {
			// When the owner is not a Configurator, the dialog gets null instead of a file. The
			// dialog edits sc_temp.pdfConfig itself, and only an OK result counts as a change.
			Configurator conf = me as Configurator;
			PdfSigPosition psp = new PdfSigPosition(sc_temp.pdfConfig, conf != null ? conf.getFirstPDFFile() : null);
			if( psp.ShowDialog(me) == DialogResult.OK ) {
				changed();
			}
		}
		private void pdfimageButton_Click(object sender, EventArgs e) {
			// The dialog receives the working configuration and enableApply so it can report its
			// own changes; this handler does not call changed().
			PdfSigContentConfig psc = new PdfSigContentConfig(sc_temp, enableApply);
			psc.ShowDialog(me);
		}
		#endregion

		#region Opciones avanzadas PDF
		internal static void initAdvPDF( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.cb_cancelSpecialPDF.Checked = config.sc_temp.pdfConfig.cancelSpecialPDF;
			config.cb_autoRotate.Checked = config.sc_temp.pdfConfig.autoRotateText;
			config.cb_allPages.Checked = config.sc_temp.pdfConfig.allPagesMark;
		}
		internal void resetAdvPDF() {
			cb_cancelSpecialPDF.Checked = sc_default.pdfConfig.cancelSpecialPDF;
			cb_autoRotate.Checked = sc_default.pdfConfig.autoRotateText;
			cb_allPages.Checked = sc_default.pdfConfig.allPagesMark;
		}
		#endregion

		#region Carpeta de salida
		internal static void initDirOut( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			config.textCarp.Text = config.sc_temp.genericConfig.PathCarpetaSalida;
		}
		internal void resetDirOut() {
			sc_temp.genericConfig.PathCarpetaSalida = sc_default.genericConfig.PathCarpetaSalida;
			textCarp.Text = sc_temp.genericConfig.PathCarpetaSalida;
		}
		private void confCarp_Click(object sender, EventArgs e) {
			// The browser opens at the folder currently shown. On any result other than OK,
			// neither the configuration nor the text changes.
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.SelectedPath = textCarp.Text;
			if( fbd.ShowDialog(me) != DialogResult.OK ) return;
			sc_temp.genericConfig.PathCarpetaSalida = fbd.SelectedPath;
			textCarp.Text = sc_temp.genericConfig.PathCarpetaSalida;
			changed();
		}
		/// <summary>
		/// Opens the folder in the desktop's file manager; a missing folder or manager does nothing.
		/// </summary>
		private void seeCarpet_Click(object sender, EventArgs e) {
			try {
				System.Diagnostics.Process.Start(textCarp.Text);
			} catch { }
		}
		#endregion

		#region Modo de salida
		/// <summary>
		/// Any mode other than the four named ones selects the default radio, and the expression
		/// box is editable only in custom mode.
		/// </summary>
		internal static void initModeOut( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			API_Firma.ModoDeSalida mds = config.sc_temp.genericConfig.modoDeSalida;
			switch( mds.modeExpression ) {
				case API_Firma.ModoDeSalida.modeExpressionValues.SIMPLE: config.radioModeSimple.Checked = true; break;
				case API_Firma.ModoDeSalida.modeExpressionValues.AUTHEN: config.radioModeAuthen.Checked = true; break;
				case API_Firma.ModoDeSalida.modeExpressionValues.CUSTODY: config.radioModeCustody.Checked = true; break;
				case API_Firma.ModoDeSalida.modeExpressionValues.CUSTOM: config.radioModeCustom.Checked = true; break;
				default: config.radioModeDefault.Checked = true; break;
			}
			config.textExpression.Text = mds.expression;
			config.textExpression.Enabled = config.radioModeCustom.Checked;
		}
		internal void resetModeOut() {
			API_Firma.ModoDeSalida def = sc_default.genericConfig.modoDeSalida;
			// Setting the expression also selects the custom mode.
			if( def.modeExpression == API_Firma.ModoDeSalida.modeExpressionValues.CUSTOM ) {
				sc_temp.genericConfig.modoDeSalida.expression = def.expression;
			} else {
				sc_temp.genericConfig.modoDeSalida.modeExpression = def.modeExpression;
			}
			// initModeOut refreshes the radios and the expression box from the restored mode.
			initModeOut(this);
		}
		private void modeRadio_CheckedChanged(object sender, EventArgs e) {
			// Unchecking a radio also raises CheckedChanged, so only the newly checked one is
			// handled, giving one update per selection. Any sender other than the four named
			// radios sets DEFAULT.
			if( sc_temp == null || !((RadioButton)sender).Checked ) return;
			API_Firma.ModoDeSalida mds = sc_temp.genericConfig.modoDeSalida;
			if( sender == radioModeSimple ) mds.modeExpression = API_Firma.ModoDeSalida.modeExpressionValues.SIMPLE;
			else if( sender == radioModeAuthen ) mds.modeExpression = API_Firma.ModoDeSalida.modeExpressionValues.AUTHEN;
			else if( sender == radioModeCustody ) mds.modeExpression = API_Firma.ModoDeSalida.modeExpressionValues.CUSTODY;
			else if( sender == radioModeCustom ) mds.modeExpression = API_Firma.ModoDeSalida.modeExpressionValues.CUSTOM;
			else mds.modeExpression = API_Firma.ModoDeSalida.modeExpressionValues.DEFAULT;
			textExpression.Text = mds.expression;
			textExpression.Enabled = radioModeCustom.Checked;
			changed();
		}
		/// <summary>
		/// A custom expression is kept only when FileDataIO accepts it; otherwise its message is
		/// shown and the box goes back to the expression in use.
		/// </summary>
		private void textExpression_Validating(object sender, CancelEventArgs e) {
			// Validation is skipped when the box is left outside custom mode or its text is
			// unchanged. e.Cancel is never set, so a rejected text does not keep the focus; the
			// box is reset instead.
			if( sc_temp == null || !radioModeCustom.Checked ) return;
			API_Firma.ModoDeSalida mds = sc_temp.genericConfig.modoDeSalida;
			if( textExpression.Text == mds.expression ) return;
			FileDataIO.expressionResult result = new FileDataIO().validateExpression(textExpression.Text);
			if( result.value != FileDataIO.expressionResult.expResultValue.OK ) {
				MessageBox.Show(me, result.info, Lang.getString("Output mode"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				textExpression.Text = mds.expression;
				return;
			}
			mds.expression = textExpression.Text;
			changed();
		}
		#endregion

		#region Registro de firmas
		internal static void initRegAdv( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			// The log path box is editable only while logging is switched on.
			config.enableLogSig.Checked = config.sc_temp.genericConfig.enableLogFirma;
			config.rutaLogFirma.Text = config.sc_temp.genericConfig.PathRegistroSalida;
			config.rutaLogFirma.Enabled = config.enableLogSig.Checked;
		}
		internal void resetRegAdv() {
			// Writes only to the controls, like the other checkbox resets in this class.
			enableLogSig.Checked = sc_default.genericConfig.enableLogFirma;
			rutaLogFirma.Text = sc_default.genericConfig.PathRegistroSalida;
		}
		#endregion

		#region Otras opciones
		internal static void initOtherAdv( object myRef ) {
			ConfiguratorPanels config = (ConfiguratorPanels)myRef;
			// The size is an int shown as text, and textBox_TextChanged parses it back.
			config.csizeConf.Text = config.sc_temp.pdfConfig.csizeConf.ToString();
		}
		internal void resetOtherAdv() {
			csizeConf.Text = sc_default.pdfConfig.csizeConf.ToString();
		}
		#endregion

		#region Manejadores
		/// <summary>
		/// Tells the Configurator that something changed, so Apply is enabled.
		/// </summary>
		private void changed() {
			// enableApply is null with the parameterless constructor, and then nothing happens.
			if( enableApply != null ) enableApply();
		}

		/// <summary>
		/// Each panel's "Restore defaults" button.
		/// </summary>
		private void resetButton_Click(object sender, EventArgs e) {
			// The sender decides which panel is reset, and changed() follows every reset. The TSA
			// reset is followed by storing the shown list into fc_temp, with the server selected
			// in the combo as the active one.
			if( sender == restabBut ) resetSelCert();
			else if( sender == button1 ) resetResCert();
			else if( sender == button3 ) resetFormFirma();
			else if( sender == resetSigOpt ) resetPrefFirma();
			else if( sender == button5 ) resetPolicFirma();
			else if( sender == button4 ) resetAdvFirma();
			else if( sender == resetDefTS ) { resetServSello(); storeTSAServers(getSelectedTSA()); }
			else if( sender == resetDefPDF ) resetTextPdf();
			else if( sender == resetDefApp ) resetWidgPdf();
			else if( sender == resetAdvPDFbutton ) resetAdvPDF();
			else if( sender == restabCarp ) resetDirOut();
			else if( sender == resetDefOutMode ) resetModeOut();
			else if( sender == resetDefSigLog ) resetRegAdv();
			else if( sender == restabAdvanced ) resetOtherAdv();
			changed();
		}

		/// <summary>
		/// Copies every checkbox of the panels into the configuration being edited.
		/// </summary>
		private void checkBox_CheckedChanged(object sender, EventArgs e) {
			// A null sc_temp means no configuration is attached. Otherwise the sender picks the
			// field that receives the box's new state, and changed() runs for any sender.
			if( sc_temp == null ) return;
			bool v = ((CheckBox)sender).Checked;
			if( sender == cancRevCertBox ) sc_temp.certConfig.cancelIfCertRevoked = v;
			else if( sender == cancExpiredCertBox ) sc_temp.certConfig.cancelIfCertExpired = v;
			else if( sender == useOnlySignPurposeBox ) sc_temp.certConfig.cancelIfBadPurpose = v;
			else if( sender == checkStart ) fc_temp.checkOnStart = v;
			else if( sender == activChecks ) fc_temp.onlineChecksOnCertSel = v;
			else if( sender == defNativ ) fc_temp.usePDF_Sign_ByDefault = v;
			else if( sender == cb_pdfTST ) fc_temp.usePDF_TS_ByDefault = v;
			else if( sender == cb_facturae ) fc_temp.useFacturaE_Sign_XML = v;
			else if( sender == usarServ ) sc_temp.timeStampConfig.useTS = v;
			else if( sender == cancNoStamp ) sc_temp.timeStampConfig.cancelIfBadTimeStamp = v;
			else if( sender == cancNoRevocBox ) sc_temp.certConfig.cancelIfNoRevocation = v;
			else if( sender == checkPadesBes || sender == checkPadesLTV ) {
				// LTV builds on BES, so it is offered only while BES is chosen.
				if( sender == checkPadesBes ) {
					checkPadesLTV.Enabled = v;
					if( !v ) checkPadesLTV.Checked = false;
				}
				// Mapping: with BES unchecked the type is CMS whatever LTV shows; with BES and LTV
				// checked it is LTV; with BES alone it is BES. Because unchecking BES also clears
				// LTV above, the type can't remain LTV without BES.
				sc_temp.pdfConfig.Type = !checkPadesBes.Checked ? API_Firma.PdfConfig.PAdESType.CMS : checkPadesLTV.Checked ? API_Firma.PdfConfig.PAdESType.LTV : API_Firma.PdfConfig.PAdESType.BES;
			}
			else if( sender == cb_insertCommit ) { sc_temp.policyConfig.enableCommitment = v; panelCommits.Enabled = v; }
			else if( sender == cb_insertPolicy ) { sc_temp.policyConfig.enablePolicy = v; panelPolicies.Enabled = v; }
			else if( sender == cb_pkcs7sha1 ) { if( cb_pkcs7sha1.Enabled ) sc_temp.pdfConfig.pkcs7sha1 = v; }
			else if( sender == cb_compatPDFMixedFilter ) sc_temp.pdfConfig.attachDigestOnDetached = v;
			else if( sender == cb_xsigExtension ) sc_temp.genericConfig.useXsig_FacturaE = v;
			else if( sender == showSign ) { sc_temp.pdfConfig.showStampSign = v; panelPDF.Enabled = v; }
			else if( sender == cb_forceValidPDFA ) sc_temp.pdfConfig.forceValidPDFA = v;
			else if( sender == cb_pdfTick ) sc_temp.pdfConfig.validityCheck = v;
			else if( sender == cb_cancelSpecialPDF ) sc_temp.pdfConfig.cancelSpecialPDF = v;
			else if( sender == cb_autoRotate ) sc_temp.pdfConfig.autoRotateText = v;
			else if( sender == cb_allPages ) sc_temp.pdfConfig.allPagesMark = v;
			else if( sender == enableLogSig ) { sc_temp.genericConfig.enableLogFirma = v; rutaLogFirma.Enabled = v; }
			changed();
		}

		/// <summary>
		/// Copies every text box of the panels into the configuration being edited; a number that
		/// does not parse is not copied.
		/// </summary>
		private void textBox_TextChanged(object sender, EventArgs e) {
			// Example: typing "12a" in the cache box leaves fc_temp.timeCache at its last parsed
			// value, yet changed() still runs. Plain text fields are copied as typed, including
			// empty text.
			if( sc_temp == null ) return;
			string t = ((TextBox)sender).Text;
			int n;
			if( sender == timeCacheBox ) { if( Int32.TryParse(t, out n) ) fc_temp.timeCache = n; }
			else if( sender == tb_policyId ) sc_temp.policyConfig.policyData.policyId = t;
			else if( sender == tb_policyHValue ) sc_temp.policyConfig.policyData.policyHashValue = t;
			else if( sender == tb_policyURI ) sc_temp.policyConfig.policyData.policyUri = t;
			else if( sender == mPDF ) sc_temp.pdfConfig.reason = t;
			else if( sender == lPDF ) sc_temp.pdfConfig.location = t;
			else if( sender == passPDFBox ) sc_temp.pdfConfig.pass4PDF = t;
			else if( sender == pageBox ) { if( Int32.TryParse(t, out n) ) sc_temp.pdfConfig.pageSpecific = n; }
			else if( sender == fieldPDF_tb ) sc_temp.pdfConfig.namefield = t;
			else if( sender == rutaLogFirma ) sc_temp.genericConfig.PathRegistroSalida = t;
			else if( sender == csizeConf ) { if( Int32.TryParse(t, out n) ) sc_temp.pdfConfig.csizeConf = n; }
			changed();
		}

		private void cmsTypeRadio_CheckedChanged(object sender, EventArgs e) {
			// Only the newly checked radio is handled. Any state other than basic or
			// references-only stores CAdES_XL.
			if( sc_temp == null || !((RadioButton)sender).Checked ) return;
			if( basicSignRadio.Checked ) sc_temp.cmstype = API_Firma.CMSType.CAdES_BES;
			else if( onlyReferencesSigRadio.Checked ) sc_temp.cmstype = API_Firma.CMSType.CAdES_C;
			else sc_temp.cmstype = API_Firma.CMSType.CAdES_XL;
			changed();
		}

		private void algRadio_CheckedChanged(object sender, EventArgs e) {
			if( sc_temp == null || !((RadioButton)sender).Checked ) return;
			// Any sender other than the SHA-256/384/512 radios stores SHA1. After storing, the
			// PKCS#7 SHA-1 box is re-evaluated, since it applies only to SHA-1.
			sc_temp.signAlgorithm = sender == sha256rb ? "SHA256" : sender == sha384rb ? "SHA384" : sender == sha512rb ? "SHA512" : "SHA1";
			setCheckedFilterAdobe();
			changed();
		}

		private void commitRadio_CheckedChanged(object sender, EventArgs e) {
			if( sc_temp == null || !((RadioButton)sender).Checked ) return;
			// Starts from proof of origin, which is also what rb_origin or any unlisted sender
			// stores.
			SignerCommitments sc = SignerCommitments.proofOfOrigin;
			if( sender == rb_receipt ) sc = SignerCommitments.proofOfReceipt;
			else if( sender == rb_delivery ) sc = SignerCommitments.proofOfDelivery;
			else if( sender == rb_sender ) sc = SignerCommitments.proofOfSender;
			else if( sender == rb_approval ) sc = SignerCommitments.proofOfApproval;
			else if( sender == rb_creation ) sc = SignerCommitments.proofOfCreation;
			sc_temp.policyConfig.signerCommit = sc;
			changed();
		}

		private void comboHashAlg_SelectedIndexChanged(object sender, EventArgs e) {
			if( sc_temp == null || comboHashAlg.SelectedIndex < 0 ) return;
			// The index is cast to PolicyHashAlg, the inverse of the cast in initPolicFirma.
			sc_temp.policyConfig.policyData.policyHashAlg = (PolicyHashAlg)comboHashAlg.SelectedIndex;
			changed();
		}

		/// <summary>
		/// Chooses a certificate from the stores and tokens, checks it as the restrictions say, and
		/// keeps it as the preselected one.
		/// </summary>
		private void confCert_Click(object sender, EventArgs e) {
			// The store is given the PKCS#11 control, the global extra certificate stores and the
			// plugin's log before selection runs.
			API_Firma.Crypto.StoreManager store = new API_Firma.Crypto.StoreManager(Principal.pkcs11Control);
			store.LogReg = new API_Firma.LogReg(PluginBase.PluginConnect.Log);
			store.extraStore = Principal.globalCertStores;
			// Any result other than OK leaves the working configuration and the panel unchanged.
			if( helper.SelCertificate(store, false, me, sc_temp, fc_temp) != API_Firma.Crypto.StoreManager.SelResult.OK ) return;
			sc_temp.certConfig.mgr = store.mgr;
			// The certificate info is rebuilt from the chosen certificate, so initSelCert shows
			// its name on green.
			fc_temp.infoCert = API_Firma.Crypto.StoreManager.preloadInfo.GetInstanceFromCertKey(store.mgr.GetCertificateWithKey());
			initSelCert(this);
			changed();
		}

		private void verCerti_Click(object sender, EventArgs e) {
			// Without a loaded manager, it first tries a preload without remote checks; if that
			// also yields none, nothing is shown.
			if( sc_temp.certConfig.mgr == null ) initShowSelCert(false);
			if( sc_temp.certConfig.mgr == null ) return;
			MessageBox.Show(me, sc_temp.certConfig.mgr.GetCertificateMS().ToString(true), Lang.getString("Certificate"));
		}
		#endregion

		#region Alta y edición de servidores TSA
		/// <summary>
		/// Text of the info resources; the key itself when the plugin has not loaded them.
		/// </summary>
		private static string infoText(string key) {
			return Principal.resmgr != null ? Principal.resmgr.GetString(key) : key;
		}

		private TSAServerData getSelectedTSA() {
			TSAServerData tsa = null;
			// Returns null when nothing is selected or when the selected text is not a key of
			// TsaByName.
			if( cb_listaServidores.SelectedItem != null ) this.TsaByName.TryGetValue(cb_listaServidores.SelectedItem.ToString(), out tsa);
			return tsa;
		}

		/// <summary>
		/// The user servers of the list become the configuration's, with selected as the active
		/// one; system servers are never stored.
		/// </summary>
		private void storeTSAServers(TSAServerData selected) {
			// A new group is built from the whole dictionary, and TsaServers is repointed to it so
			// both fields share one group. When selected is null, setStablishedTSA is not called.
			fc_temp.TSAServers = new TSAServerData.GrupoServidores(this.TsaByName);
			this.TsaServers = fc_temp.TSAServers;
			if( selected != null ) this.TsaServers.setStablishedTSA(selected);
			changed();
		}

		private void cb_listaServidores_SelectedIndexChanged(object sender, EventArgs e) {
			TSAServerData tsa = getSelectedTSA();
			// Reselecting the active server, as FillComboTSA does when it restores the selection,
			// changes nothing and does not enable Apply.
			if( tsa == null || tsa.uniq == TsaServers.TsaActive.uniq ) return;
			// The fields are cleared, the checkbox included, because FillTSAValue writes only the
			// URL label for a system server.
			sURL.Text = "";
			sUser.Text = "";
			sPass.Text = "";
			checkAuth.Checked = false;
			FillTSAValue(tsa);
			// The choice becomes active on the shared group, which fc_temp also holds.
			TsaServers.setStablishedTSA(tsa);
			changed();
		}

		/// <summary>
		/// Adds a server, or edits the selected one when it is the user's; system servers can't be
		/// edited, so for them the dialog starts empty.
		/// </summary>
		private void button2_Click(object sender, EventArgs e) {
			TSAServerData tsa = getSelectedTSA();
			// A selected system server is treated like no selection, so the dialog creates a new
			// server instead.
			if( tsa != null && tsa.DeSistema ) tsa = null;
			TSAServerData edited = editTSA(tsa);
			if( edited == null ) return;
			// The old name is removed before adding, so a renamed server replaces its old entry;
			// editTSA has already refused names held by other servers.
			if( tsa != null ) this.TsaByName.Remove(tsa.Nombre);
			this.TsaByName.Add(edited.Nombre, edited);
			// The edited server becomes the active one, and refilling the combo selects it again
			// through its uniq.
			storeTSAServers(edited);
			FillComboTSA();
		}

		/// <summary>
		/// Asks for name, URL and credentials until they are complete, well formed and the name is
		/// not taken by another server. Returns null on cancel.
		/// </summary>
		private TSAServerData editTSA(TSAServerData tsa) {
			// The dialog is built in code: name, URL, authentication flag, user and password, plus
			// Accept and Cancel buttons whose DialogResult closes it.
			Form f = new Form();
			f.Text = Lang.getString("Timestamp server");
			f.FormBorderStyle = FormBorderStyle.FixedDialog;
			f.MaximizeBox = false;
			f.MinimizeBox = false;
			f.ShowInTaskbar = false;
			f.StartPosition = FormStartPosition.CenterParent;
			f.ClientSize = new System.Drawing.Size(420, 200);
			add(f, new Label(), "lName", "Name:", 10, 13, 110, 20);
			TextBox tName = add(f, new TextBox(), "tName", tsa != null ? tsa.Nombre : "", 125, 10, 285, 22);
			add(f, new Label(), "lUrl", "URL:", 10, 43, 110, 20);
			TextBox tUrl = add(f, new TextBox(), "tUrl", tsa != null ? tsa.Url : "", 125, 40, 285, 22);
			CheckBox cAuth = add(f, new CheckBox(), "cAuth", "The server requires user and password", 10, 70, 400, 22);
			cAuth.Checked = tsa != null && tsa.Autenticado;
			add(f, new Label(), "lUser", "User:", 10, 100, 110, 20);
			TextBox tUser = add(f, new TextBox(), "tUser", tsa != null ? tsa.Usuario : "", 125, 97, 200, 22);
			add(f, new Label(), "lPass", "Password:", 10, 130, 110, 20);
			TextBox tPass = add(f, new TextBox(), "tPass", tsa != null ? tsa.Password : "", 125, 127, 200, 22);
			tPass.PasswordChar = '*';
			Button ok = add(f, new Button(), "ok", "Accept", 230, 163, 85, 28);
			ok.DialogResult = DialogResult.OK;
			add(f, new Button(), "cancel", "Cancel", 325, 163, 85, 28).DialogResult = DialogResult.Cancel;
			f.AcceptButton = ok;
			// The form is localized once, before it is first shown.
			Lang.changeFormLang(f);
			// Each invalid entry shows a message and reopens the same dialog with the typed values
			// kept. Only a non-OK close leaves the loop and returns null.
			while( f.ShowDialog(me) == DialogResult.OK ) {
				string name = tName.Text.Trim(), url = tUrl.Text.Trim();
				Uri uri;
				TSAServerData other;
				// Name and URL are trimmed before these checks, while user and password are kept
				// as typed. A user is required only when authentication is checked.
				if( Utils.isEmpty(name) || Utils.isEmpty(url) || (cAuth.Checked && Utils.isEmpty(tUser.Text)) ) {
					MessageBox.Show(f, infoText("adviseTSAIncomplete"));
				} else if( !Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) ) {
					MessageBox.Show(f, infoText("malformedURItsa"));
				} else if( this.TsaByName.TryGetValue(name, out other) && other != tsa ) {
					MessageBox.Show(f, infoText("adviseTSARepeatedName"));
				} else {
					// Editing keeps the server's uniq, policy id, hash algorithm, and preemptive
					// and nonce settings. A new server gets a fresh id from genUUID, no policy id,
					// SHA1, and both flags off.
					return new TSAServerData(name, tsa != null ? tsa.uniq : TSAServerData.genUUID(), url, tUser.Text, tPass.Text, cAuth.Checked, false, tsa != null ? tsa.PolicyId : null,
						tsa != null ? tsa.tsaHashAlg : TSAServerData.TSAHashAlg.SHA1, tsa != null && tsa.Preemptive, tsa != null && tsa.IncludeNonce);
				}
			}
			// Reached only when the dialog closes with a result other than OK.
			return null;
		}
		#endregion
	}
}
