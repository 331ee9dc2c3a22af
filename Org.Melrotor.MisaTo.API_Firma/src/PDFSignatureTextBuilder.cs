/*
 * Builds the text shown in a PDF's visible signature box, from values set on the builder or read
 * from a certificate manager. Callers configure an instance through the set methods, or through
 * createCustomDefault for a preview, and then call getString. That call either lays out a fixed
 * set of labelled lines or hands a user template to the NortaRio Macro engine. In the template
 * case, the nested solver reads the builder's fields back through its myref reference. Names left
 * empty are looked up from the ManageCert certificate and chain at render time, so setters and mgr
 * must be in place before getString is called.
 */
using System;
using System.Linq;
using System.Text;
using Org.Melrotor.MisaTo.NortaRio;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using System.Dynamic;
using System.Runtime.InteropServices.ComTypes;
using System.Globalization;
using System.Threading;

namespace Org.Melrotor.MisaTo.API_Firma
{
    /// <summary>
    /// Produces the visible signature text, either as a fixed layout (DEFAULT) or by expanding a
    /// user macro template (CUSTOM).
    /// </summary>
    public class PDFSignatureTextBuilder
    {
        /// <summary>
        /// DEFAULT is member zero, so a new builder renders the fixed layout until setType selects
        /// CUSTOM.
        /// </summary>
        public enum Type { DEFAULT, CUSTOM };

        /// <summary>
        /// Source of the signing certificate and chain for every fallback lookup; while it is null
        /// those lookups return empty strings and the EMAIL and CERTHASH elements write nothing
        /// unless preview values are set.
        /// </summary>
        protected ManageCert mgr;
        /// <summary>
        /// Only the DEFAULT layout reads this; a CUSTOM template shows the date only where it
        /// contains a DATETIME element.
        /// </summary>
        protected bool excludeDateTime;
        /// <summary>
        /// Chooses the field separator in the DEFAULT layout and is passed to the macro engine as
        /// its conditional separator mode.
        /// </summary>
        protected bool isCentered;
        protected Type type;
        /// <summary>
        /// Read only by the VER template element, which dereferences it and its genericConfig.
        /// </summary>
        protected SignConfig signConfig;

        /// <summary>
        /// Empty values mean "take it from mgr". createCustomDefault fills these with placeholder
        /// labels to build a preview.
        /// </summary>
        protected string nameCert = string.Empty;
        protected string nameRootCA = string.Empty;
        protected string nameIssuerCA = string.Empty;
        /// <summary>
        /// Stays at the construction time unless setDatetime replaces it; both layouts format this
        /// value.
        /// </summary>
        protected DateTime date = System.DateTime.Now;
        protected string reason = string.Empty;
        protected string location = string.Empty;
        /// <summary>
        /// Kept in \r\n form, because setCustomMacro normalises it before storing.
        /// </summary>
        protected string customMacro = string.Empty;

        /// <summary>
        /// When set, these replace the certificate's hash and email, so a preview can be made with
        /// no real certificate.
        /// </summary>
        private string fakeHash = null;
        private string fakeEmail = null;

        /// <summary>
        /// The constructor takes the current time again, so the stored date is the moment of
        /// construction.
        /// </summary>
        public PDFSignatureTextBuilder()
        {
            date = System.DateTime.Now;
        }

        public void setSignConfig(SignConfig signConfig)
        {
            this.signConfig = signConfig;
        }

        public void setNameCert(string nameCert)
        {
            this.nameCert = nameCert;
        }

        public void setNameRootCA(string nameRootCA)
        {
            this.nameRootCA = nameRootCA;
        }

        public void setNameIssuerCA(string nameIssuerCA)
        {
            this.nameIssuerCA = nameIssuerCA;
        }

        public void setMgr(ManageCert mgr)
        {
            this.mgr = mgr;
        }

        public void setDatetime(DateTime date)
        {
            this.date = date;
        }

        public void setReason(string reason)
        {
            this.reason = reason;
        }

        public void setLocation(string location)
        {
            this.location = location;
        }

        public void setExcludeDateTime(bool excludeDateTime)
        {
            this.excludeDateTime = excludeDateTime;
        }

        /// <summary>
        /// Turns every bare \n into \r\n and leaves existing \r\n as it is. For example,
        /// "a\nb\r\nc" becomes "a\r\nb\r\nc".
        /// </summary>
        private string FixNewLine(string cad)
        {
            // A null template becomes an empty string, which getCustomString later treats as "no
            // custom text".
            if (cad == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            // Tracks whether the previous character was \r, so a \n that already follows one is
            // not given a second \r.
            bool beforeCr = false;
            for (int i = 0; i < cad.Length; i++)
            {
                char ch = cad[i];
                if (ch == '\n' && beforeCr == false)
                {
                    sb.Append('\r');
                }
                sb.Append(ch);
                beforeCr = ch == '\r';
            }
            return sb.ToString();
        }

        public void setCustomMacro(string customMacro)
        {
            // Normalising here means every stored template has uniform line breaks before the
            // macro engine parses it.
            this.customMacro = FixNewLine(customMacro);
        }

        public void setIsCentered(bool isCentered)
        {
            this.isCentered = isCentered;
        }

        public void setType(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// Any value other than DEFAULT, and with two members that is CUSTOM, goes to the template
        /// path.
        /// </summary>
        public string getString()
        {
            if (this.type == Type.DEFAULT)
            {
                return getDefaultString();
            }
            else
            {
                return getCustomString();
            }
        }
        protected string getDefaultString()
        {
            StringBuilder sb = new StringBuilder();
            // Works on a local copy, so the fallback name is never written back into the field and
            // is looked up again on each call.
            string nameCert = this.nameCert;
            // Only an exactly empty nameCert falls back to mgr; a null value does not.
            if (nameCert == string.Empty)
            {
                nameCert = getNameCertFromMgr();
            }

            // Each line is added only when its value is non-empty. For example, with signer Ann,
            // reason Test, no location, not centered and the date included, the result is
            // "Digitally signed by: Ann", then "\nReason: Test", then "\nDate and time: ..." with
            // labels translated by Lang.
            if (!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(nameCert))
            {
                sb.Append(Lang.getString("Digitally signed by") + ": ").Append(nameCert);
            }
            if (!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(reason))
            {
                // Centered layouts put fields on one line, separated by seven spaces; otherwise
                // each field gets its own line.
                if (isCentered)
                {
                    sb.Append("       ");
                }
                else
                {
                    sb.Append('\n');
                }
                sb.Append(Lang.getString("Reason") + ": ").Append(reason);
            }
            if (!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(location))
            {
                if (isCentered)
                {
                    sb.Append("       ");
                }
                else
                {
                    sb.Append('\n');
                }
                sb.Append(Lang.getString("Location") + ": ").Append(location);
            }
            // The date part always opens with '\n', in centered mode too, so with no signer,
            // reason or location the text begins with a line break.
            if (!excludeDateTime)
            {
                sb.Append('\n');
                // A Spanish culture uses a fixed dd.MM.yyyy HH:mm:ss format. Other cultures use
                // their own short date followed by the long time.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString().Equals("es"))
                {
                    sb.Append(Lang.getString("Date and time") + ": ").Append(date.ToString("dd.MM.yyyy HH:mm:ss"));
                }
                else
                {
                    // The culture is rebuilt from the two-letter language only, so the region of
                    // the current culture is dropped and .NET's specific culture for that language
                    // supplies the short date and long time patterns.
                    string dmy = date.ToString(CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString()).DateTimeFormat.ShortDatePattern);
                    string hms = date.ToString(CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString()).DateTimeFormat.LongTimePattern);

                    sb.Append(Lang.getString("Date and time") + ": ").Append(dmy+" "+hms);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The parameterless form asks for the short name that CryptoUtils.getSimpleName extracts.
        /// </summary>
        protected string getNameCertFromMgr() { return getNameCertFromMgr(false); }
        /// <summary>
        /// complete true returns the full subject DN. false passes it through getSimpleName.
        /// </summary>
        protected string getNameCertFromMgr(bool complete)
        {
            if (mgr == null)
            {
                return string.Empty;
            }
            X509Certificate c = mgr.GetCertificateBC();
            X509Name n = c.SubjectDN;
            // Passing true to X509Name.ToString writes the DN components in the reverse of their
            // encoded order.
            string nn = n.ToString(true, X509Name.DefaultSymbols);
            return complete ? nn : Org.Melrotor.MisaTo.NortaRio.CryptoUtils.getSimpleName(nn);
        }
        /// <summary>
        /// Returns the root's short name by default; the overload with complete true returns its
        /// full subject DN instead.
        /// </summary>
        protected string getNameCAFromMgr() { return getNameCAFromMgr(false); }
        protected string getNameCAFromMgr(bool complete)
        {
            if (mgr == null)
            {
                return string.Empty;
            }
            // Uses the last certificate of the chain as the root. It returns empty when the chain
            // is flagged as revoked on the signing date.
            CertificateInfo[] chain = mgr.GetChain();
            // The chain is read before the revocation flag is checked, and the flag check returns
            // empty without touching the chain.
            if (mgr.chainFlagsOnDate.checkFlag(ManageCert._ChainFlagsEnum.CERT_REVOKED))
            {
                return string.Empty;
            }
            // Takes the last entry as the root; it needs a non-empty chain.
            X509Certificate c = chain[chain.Length - 1].certificate;
            X509Name n = c.SubjectDN;
            string nn = n.ToString(true, X509Name.DefaultSymbols);
            return complete ? nn : Org.Melrotor.MisaTo.NortaRio.CryptoUtils.getSimpleName(nn);
        }
        protected string getNameCAIssuerFromMgr() { return getNameCAIssuerFromMgr(false); }
        protected string getNameCAIssuerFromMgr(bool complete)
        {
            if (mgr == null)
            {
                return string.Empty;
            }
            // The issuer comes from the signing certificate's own IssuerDN, not from the chain, so
            // it is reported even when the chain is flagged as revoked.
            X509Certificate c = mgr.GetCertificateBC();
            X509Name n = c.IssuerDN;
            string nn = n.ToString(true, X509Name.DefaultSymbols);
            return complete ? nn : Org.Melrotor.MisaTo.NortaRio.CryptoUtils.getSimpleName(nn);
        }

        /// <summary>
        /// An empty template gives empty text. Otherwise each macro element is resolved through
        /// _internal_solver against this builder.
        /// </summary>
        protected string getCustomString()
        {
            // An empty or null template skips the macro engine entirely.
            if(Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(customMacro))
            {
                return string.Empty;
            }
            Org.Melrotor.MisaTo.NortaRio.Macro macro = new Org.Melrotor.MisaTo.NortaRio.Macro();
            // The solver needs the back-reference because it reads this builder's protected and
            // private fields during rendering.
            _internal_solver internal_Solver = new _internal_solver()
            {
                myref = this
            };
            // The solver and the separator mode are both installed before ToString renders the
            // imported template.
            macro.setSolver(internal_Solver);
            macro.import(customMacro);
            macro.setConditionalSeparatorMode(isCentered);
            return macro.ToString();
        }

        /// <summary>
        /// Builds a preview builder with placeholder names, an all-zero hash and a sample email, so
        /// CUSTOM templates render without a real signature.
        /// </summary>
        public static PDFSignatureTextBuilder createCustomDefault(SignConfig sc, ManageCert manageCert)
        {
            // Each preview value goes through the same setters a real signing would use, so the
            // preview shares getString's code path.
            PDFSignatureTextBuilder builder = new PDFSignatureTextBuilder();
            builder.setDatetime(System.DateTime.Now);
            builder.setExcludeDateTime(false);
            builder.setIsCentered(false);
            builder.setLocation(sc.pdfConfig.location);
            builder.setReason(sc.pdfConfig.reason);
            builder.setSignConfig(sc);
            // mgr is still set, but the placeholder names set just below are non-empty, so SIGNER,
            // CA and ISSUER never fall back to it. EMAIL and CERTHASH read the preview values
            // instead of the certificate.
            builder.setMgr(manageCert);
            builder.setType(PDFSignatureTextBuilder.Type.CUSTOM);
            builder.setNameCert(Lang.getString("Selected Certificate Name"));
            builder.setNameRootCA(Lang.getString("Selected Certificate Root CA Name"));
            builder.setNameIssuerCA(Lang.getString("Selected Certificate Issuer CA Name"));
            builder.setVirtualHash("0000000000000000000000000000000000000000000000000000000000000000");
            builder.setVirtualEmail("example.email@from.certificate");
            return builder;
        }

        private void setVirtualHash(string virtualHash)
        {
            fakeHash = virtualHash;
        }

        private void setVirtualEmail(string virtualEmail)
        {
            fakeEmail = virtualEmail;
        }

        /// <summary>
        /// Resolves one macro element. Parameter 0 selects a label: an int 1 means "use the default
        /// label", and a non-empty string is a custom label. Parameter 1 is either the short-name
        /// flag (int 1) or a date format string. Nothing is written when the value is empty.
        /// </summary>
        protected class _internal_solver : Org.Melrotor.MisaTo.NortaRio.Macro.Solver
        {
            /// <summary>
            /// The builder whose fields supply every value; it must be assigned before the macro
            /// engine calls the solver.
            /// </summary>
            public PDFSignatureTextBuilder myref;

            /// <summary>
            /// Public no-op. The macro engine calls the explicit interface implementation below.
            /// </summary>
            public void SolveMacro(Macro m, Macro.Fragment fragment, StringBuilder sb, Macro.Fragment previosFragment, ref bool skipNextLine)
            { }

            /// <summary>
            /// Only Macro.Element fragments are handled; any other fragment type writes nothing
            /// into sb.
            /// </summary>
            void Macro.Solver.SolveMacro(Macro m, Macro.Fragment fragment, StringBuilder sb, Macro.Fragment previosFragment, ref bool skipNextLine)
            {
                if (fragment is Macro.Element)
                {
                    Macro.Element elem = fragment as Macro.Element;
                    bool conditional = false;
                    string label = null;
                    // Parameter 0 decides whether a label is written. For example, SIGNER(1) gives
                    // "Digitally signed by: " plus the name, SIGNER("By: ") gives "By: " plus the
                    // name, and SIGNER alone, SIGNER(0) or SIGNER("") give the bare name.
                    if (elem.parameters.Count >= 1)
                    {
                        if (elem.parameters[0].isInt() && elem.parameters[0].getValueAsInt() == 1)
                        {
                            conditional = true;
                        }
                        else if (elem.parameters[0].isString())
                        {
                            label = elem.parameters[0].getValueAsString();
                            // An empty string label is treated like having no parameter: no custom
                            // label and no default label.
                            if (Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(label))
                            {
                                label = null;
                            }
                            else
                            {
                                conditional = true;
                            }
                        }
                    }
                    // toAppend stays null for element names that match no case, so unknown
                    // elements write nothing.
                    string toAppend = null;
                    string labelToAppend = null;

                    bool addToReplacedEl = true;
                    bool complete = false;
                    // Element names are matched case-sensitively against the literal strings
                    // below.
                    switch (elem.name)
                    {
                        case "CA":
                            {
                                toAppend = myref.nameRootCA;
                                complete = false;
                                // Parameter 1 equal to 1 sets the flag that is passed as complete,
                                // so it asks for the full DN rather than the simple name.
                                if (elem.parameters.Count >= 2 && elem.parameters[1].isInt() && elem.parameters[1].getValueAsInt() == 1)
                                {
                                    complete = true;
                                }
                                if (Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(toAppend))
                                {
                                    // Falls back to the chain's root only when no root name was
                                    // set on the builder; the complete flag then picks the full DN
                                    // or the short name.
                                    toAppend = myref.getNameCAFromMgr(complete);
                                }
                                labelToAppend = Lang.getString("Certificate root CA") + ": ";
                            }
                            break;
                        case "ISSUER":
                            {
                                toAppend = myref.nameIssuerCA;
                                complete = false;
                                if (elem.parameters.Count >= 2 && elem.parameters[1].isInt() && elem.parameters[1].getValueAsInt() == 1)
                                {
                                    complete = true;
                                }
                                if (Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(toAppend))
                                {
                                    // The fallback reads the signing certificate's issuer, with
                                    // the same complete flag as CA.
                                    toAppend = myref.getNameCAIssuerFromMgr(complete);
                                }
                                labelToAppend = Lang.getString("Certificate issuer CA") + ": ";
                            }
                            break;
                        case "EMAIL":
                            {
                                // With neither a preview email nor a manager there is no source at
                                // all, so nothing is written.
                                if (myref.fakeEmail == null && myref.mgr == null)
                                    break;
                                // A preview email takes precedence over the certificate even when
                                // mgr is set.
                                if (myref.fakeEmail != null)
                                {
                                    toAppend = myref.fakeEmail;
                                }
                                else
                                {
                                    Org.BouncyCastle.X509.X509Certificate cert = myref.mgr.GetCertificateBC();
                                    if (cert != null)
                                    {
                                        toAppend = CryptoUtils.getEmailFromCert(cert);
                                    }
                                }
                                // A null result from CryptoUtils.getEmailFromCert leaves the
                                // element out, label included.
                                if (toAppend == null)
                                    break;
                                labelToAppend = Lang.getString("Email") + ": ";
                            }
                            break;
                        case "CERTHASH":
                            {
                                // Like EMAIL, a preview hash wins over mgr, and with neither
                                // source the element writes nothing.
                                if (myref.fakeHash == null && myref.mgr == null)
                                    break;
                                if (myref.fakeHash != null)
                                {
                                    toAppend = myref.fakeHash;
                                    labelToAppend = Lang.getString("Certificate Hash") + ": ";
                                }
                                else
                                {
                                    // A manager with no certificate also gives no output for this
                                    // element.
                                    if (myref.mgr.GetCertificateBC() == null)
                                        break;
                                    // The hash is the uppercase hex SHA-256 of the certificate's
                                    // DER encoding.
                                    toAppend = Org.Melrotor.MisaTo.NortaRio.Utils.ToHex(DigestUtilities.CalculateDigest(
                                        "SHA-256",
                                        myref.mgr.GetCertificateBC().GetEncoded()
                                        )).ToUpperInvariant();
                                    labelToAppend = Lang.getString("Certificate Hash") + ": ";
                                }
                            }
                            break;
                        // The label and format follow the same culture rule as the DEFAULT layout:
                        // a Spanish culture gets dd.MM.yyyy and HH:mm:ss, and any other culture
                        // gets its specific culture's patterns.
                        case "DATETIME":
                            {
                                toAppend = myref.nameRootCA;
                                string dmy;
                                string hms;
                                if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString().Equals("es"))
                                {
                                    dmy = ("dd.MM.yyyy");
                                    hms = ("HH:mm:ss");
                                }
                                else
                                {
                                    dmy = CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString()).DateTimeFormat.ShortDatePattern;
                                    hms = CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString()).DateTimeFormat.LongTimePattern;
                                }

                                // The default format joins the date and time patterns with a
                                // single space.
                                string format = dmy + " " + hms;

                                // A string in parameter 1 overrides the culture format. An invalid
                                // format is caught, and the element is then skipped.
                                if (elem.parameters.Count >= 2 && elem.parameters[1].isString())
                                {
                                    // Any string in parameter 1 is used as a .NET custom format.
                                    // For example, "yyyy-MM-dd" writes only the date, with
                                    // four-digit year, month and day joined by hyphens.
                                    format = elem.parameters[1].getValueAsString();
                                }
                                try
                                {
                                    toAppend = myref.date.ToString(format);
                                    labelToAppend = Lang.getString("Date and time") + ": ";
                                }
                                catch { }
                            }
                            break;
                        // Location and reason come only from the builder fields, with no
                        // certificate fallback.
                        case "LOCATION":
                            {
                                if (Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(myref.location))
                                {
                                    break;
                                }
                                toAppend = myref.location;
                                labelToAppend = Lang.getString("Location") + ": ";
                            }
                            break;
                        case "REASON":
                            {
                                if (Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(myref.reason))
                                {
                                    break;
                                }
                                toAppend = myref.reason;
                                labelToAppend = Lang.getString("Reason") + ": ";
                            }
                            break;
                        case "SIGNER":
                            {
                                // The signer name set on the builder takes precedence; the
                                // certificate subject is read only when it is empty.
                                toAppend = myref.nameCert;
                                complete = false;
                                if (elem.parameters.Count >= 2 && elem.parameters[1].isInt() && elem.parameters[1].getValueAsInt() == 1)
                                {
                                    complete = true;
                                }
                                if (Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(toAppend))
                                {
                                    // Parameter 1 equal to 1 asks for the full subject DN, as with
                                    // CA and ISSUER.
                                    toAppend = myref.getNameCertFromMgr(complete);
                                }
                                labelToAppend = Lang.getString("Digitally signed by") + ": ";
                            }
                            break;
                        case "VER":
                            {
                                // This expects signConfig and its genericConfig to be set; there
                                // is no null check.
                                toAppend = myref.signConfig.genericConfig.xsVersion;
                                // The version string gets the default label; a custom label from
                                // parameter 0 still overrides it at the end.
                                labelToAppend = Lang.getString("MisaTo Version") + ": ";
                                break;
                            }
                    }
                    // All cases meet here: an empty or null value writes nothing, so a missing
                    // field never leaves a dangling label.
                    if (Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(toAppend) == false)
                    {
                        // The label is written only in conditional mode, and then only when a
                        // value exists. A custom label takes precedence over the default one.
                        if (addToReplacedEl && conditional)
                        {
                            if (!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(label))
                            {
                                // A custom label is written exactly as given, so any separator
                                // such as ": " must be part of the template.
                                sb.Append(label);
                            }
                            else if (!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(labelToAppend))
                            {
                                sb.Append(labelToAppend);
                            }
                        }
                        // The value is appended directly after the label with no separator or line
                        // break; line breaks come from the template text itself.
                        sb.Append(toAppend);
                    }
                }
            }
        }
    }
}
