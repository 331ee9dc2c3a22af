/*
 * Dialog for editing the custom text of a PDF signature. Macro buttons insert tokens of the form
 * ${NAME} or ${NAME,flag} at the caret. Every text change asks for a fresh preview, which is built
 * on a background thread from a cloned SignConfig. A shared counter guarded by a lock lets only
 * one background loop run at a time. Accept returns, in the public text field, the last text
 * passed to the preview builder.
 */
using System;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.API_Firma;
using System.Text;

namespace Org.Melrotor.MisaTo.Firma
{
    public partial class PdfSigCustomText : Form
    {
        private SignConfig sc;
        public string text;
        private String possibleMacro;
        private object loopRefrestLock = "LOCK";
        /// <summary>
        /// Counts refresh requests not yet processed; a value above zero means a background loop is
        /// running.
        /// </summary>
        private int loopRefresh;

        /**
         * constructor
         */
        public PdfSigCustomText(SignConfig sc, String customText)
        {
            InitializeComponent();

            this.sc = sc;

            textBoxCustomText.Text = customText;
            Lang.changeFormLang(this);

            refreshMacro();
        }

        /**
         * macro button
         */
        private void buttonMacro_Click(object sender, EventArgs e)
        {
            if (!(sender is Button)) return;

            Button button = (Button) sender;
            StringBuilder toAppend = new StringBuilder("${");
            bool labelPosible = true;
            bool allFormat = false;

            // Buttons are matched by their Name property, and a name not listed here returns
            // without inserting anything.
            switch (button.Name)
            {
                case "buttonSigner":
                    toAppend.Append("SIGNER");
                    break;
                case "buttonReason":
                    toAppend.Append("REASON");
                    break;
                case "buttonDate":
                    toAppend.Append("DATETIME");
                    allFormat = true;
                    break;
                case "buttonLocation":
                    toAppend.Append("LOCATION");
                    break;
                case "buttonCertHash":
                    toAppend.Append("CERTHASH");
                    break;
                case "buttonCondSep":
                    toAppend.Append("CS");
                    labelPosible = false;
                    break;
                case "buttonVersion":
                    toAppend.Append("VER");
                    break;
                case "buttonCAName":
                    toAppend.Append("CA");
                    break;
                case "buttonEmail":
                    toAppend.Append("EMAIL");
                    break;
                case "buttonIssuerCAName":
                    toAppend.Append("ISSUER");
                    break;
                default:
                    return;
            }

            // The Conditional Separator never takes a flag, so it always gives "${CS}". Signer
            // with "Add labels" checked gives "${SIGNER,1}". Date with the box unchecked gives
            // "${DATETIME,0}", while Signer unchecked gives "${SIGNER}".
            if (labelPosible && checkBoxWithLabels.Checked)
            {
                toAppend.Append(",1");
            }
            else if (allFormat)
            {
                toAppend.Append(",0");
            }

            toAppend.Append("}");

            string customText = toAppend.ToString();

            // The token is inserted before any selected text rather than replacing it. Setting
            // Text raises TextChanged, which queues a preview refresh, and the caret is then moved
            // to just after the token.
            int cursorPos = textBoxCustomText.SelectionStart;
            textBoxCustomText.Text = textBoxCustomText.Text.Insert(cursorPos, customText);
            textBoxCustomText.SelectionStart = cursorPos + customText.Length;
            textBoxCustomText.Focus();
        }

        private void refreshMacro()
        {
            lock (loopRefrestLock)
            {
                // Only the first request starts a worker. Later requests just raise the counter so
                // the running loop processes them.
                bool alreadyStarted = loopRefresh > 0;
                loopRefresh++;
                if (alreadyStarted) return;
            }

            ThreadHelper th = new ThreadHelper();

            // The text is read on the UI thread before the work is handed to the background.
            String input = textBoxCustomText.Text;
            String outputText = null;
            bool loop;

            th.Run(delegate
            {
                // Background method
                do
                {
                    new Macro().import(input);
                    possibleMacro = input;
                    PDFSignatureTextBuilder ptb;
                    // The config is cloned so that setting xsVersion for the preview leaves the
                    // dialog's own config unchanged.
                    SignConfig sc2 = sc.Clone();
                    sc2.genericConfig.xsVersion = Principal.xsVersion;
                    ptb = PDFSignatureTextBuilder.createCustomDefault(sc2, Principal.manageCert);
                    ptb.setCustomMacro(possibleMacro);
                    outputText = ptb.getString();

                    lock (loopRefrestLock)
                    {
                        // Each pass handles one request. For example, if two edits arrive during
                        // the first pass, the counter goes 3→2→1→0, so the loop runs three times
                        // and re-reads the textbox before each repeat.
                        loopRefresh--;
                        loop = loopRefresh > 0;
                        if (loop) th.NotifyMainLoop(new ThreadHelper.THCodeDel(delegate
                        {
                            // Main method
                            input = textBoxCustomText.Text;
                        }));
                    }
                } while (loop);

                // The preview box is written once, with the output of the final pass.
                th.NotifyMainLoop(new ThreadHelper.THCodeDel(delegate
                {
                    // Main method
                    textBoxShowTest.Text = outputText;
                }));
            }, delegate
            {
                // Finally method
            });
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            // Returns the text last sent to the preview builder, not a re-read of the textbox.
            this.text = possibleMacro;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void textBoxCustomText_TextChanged(object sender, EventArgs e)
        {
            refreshMacro();
        }
    }
}
