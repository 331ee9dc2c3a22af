/*
 * Builds output file names and paths for signing and timestamping from a template in which
 * %-tokens stand for parts of the input name, the transaction and signature dates and times,
 * random ids, and names taken from the signer certificate or the timestamp server. A preset mode
 * or a custom template chooses the template. initializeTrans and initializeSign fill the values
 * the tokens read; until they run, those tokens expand to empty text, because null values are
 * appended as nothing. getPathSalida joins the output folder with the expanded name, and
 * getPathFirma adds the extension for a detached signature or timestamp. The object is mutable and
 * reached through the signing configuration, so each signing call overwrites its per-signature
 * fields.
 */
using System;
using System.Text;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

using System.IO;


using System.Xml.Serialization;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using System.Text.RegularExpressions;

namespace Org.Melrotor.MisaTo.API_Firma
{
    [CustomSerializableAttribute]
    public class ModoDeSalida : System.ICloneable
    {
        [Serializable]
        public enum modeExpressionValues { DEFAULT, SIMPLE, AUTHEN, CUSTODY, CUSTOM };
        [Serializable]
        public enum SignType { PDF, PKCS7, TST, XML};
        [CustomSerializableAttribute]
        private int _iModeExpression;
        [CustomSerializableAttribute]
        private string _expression;
        /// <summary>
        /// When true, a ".xml" extension (matched in any case) is written as ".xsig" by the %x
        /// token.
        /// </summary>
        public bool changeExtensionXML2XSIG = false;

        public ModoDeSalida.SignType type;
        public string dateTrans, timeTrans, timeTransAlt;
        public string dateSign, timeSign;
        public string idSign, idTrans;

        public string SubjectSign;
        public string NameSign;

        /// <summary>
        /// Starts in DEFAULT mode, so _expression begins as "%n_%f%x". type keeps its default
        /// value, the first enum member, PDF.
        /// </summary>
        public ModoDeSalida()
        {                        
            modeExpression = modeExpressionValues.DEFAULT;
        }

        /// <summary>
        /// Passing true also sets type to PKCS7; passing false leaves it at PDF.
        /// </summary>
        public ModoDeSalida(bool doDefaultInitialization) : this()
        {
            if (doDefaultInitialization)
            {
                this.type = SignType.PKCS7;
                this.modeExpression = modeExpressionValues.DEFAULT;                
            }
        }

        public ModoDeSalida.modeExpressionValues modeExpression
        {
            get { return (modeExpressionValues)_iModeExpression; }
            set
            {
                // Choosing a preset copies its template into _expression, which overwrites any
                // custom template set before. Choosing CUSTOM keeps whatever template is already
                // stored, which is often the previous preset's.
                if (value != modeExpressionValues.CUSTOM)
                {
                    _expression = getExpression(value);
                }
                 _iModeExpression = (int)value;
            }
        }

        public string getExpression(modeExpressionValues mode)
        {
                       
            switch (mode)
            {
                case modeExpressionValues.SIMPLE: return "%n%x";
                
                
                
                case modeExpressionValues.DEFAULT: return "%n_%f%x";

                case modeExpressionValues.AUTHEN: return "%n_%F_%N%x";
                // The backslash puts the output into a subfolder named from the transaction date,
                // time and id, followed by the usual name. For example, "doc.pdf" becomes roughly
                // "<date>_h09m05s07_<id>\doc_<signed-by text>_<name>.pdf".
                case modeExpressionValues.CUSTODY: return "%D_%H_%I\\%n_%F_%N%x";                
                case modeExpressionValues.CUSTOM:
                // Integer values outside the enum fall here as well and return the stored
                // template.
                default:
                    return _expression;
            }

            
        }
        

        public string expression
        {
            get { return getExpression(modeExpression); }
            set
            {
                // CUSTOM mode leaves _expression untouched, so the value assigned next is the
                // template that getExpression returns from then on.
                modeExpression = modeExpressionValues.CUSTOM;
                _expression = value;
            }
        }

        /// <summary>
        /// Sets the per-transaction fields: a 12-letter lowercase id, a yyyy-MM-dd date, and a time
        /// such as "h09m05s07" with "09:05:07" as the alternative form. All come from local time,
        /// and a non-null certificate also fills the signer names.
        /// </summary>
        public void initializeTrans(CertificateInfo certSigner)
        {
            DateTime now = DateTime.Now;

            this.idTrans = RandomString(12, true);
            this.dateTrans = now.Year.ToString("0000") + @"-" + now.Month.ToString("00") + @"-" + now.Day.ToString("00");
            this.timeTrans = "h" + now.Hour.ToString("00") + @"m" + now.Minute.ToString("00") + @"s" + now.Second.ToString("00");
            this.timeTransAlt = now.Hour.ToString("00") + @":" + now.Minute.ToString("00") + @":" + now.Second.ToString("00");

            if (certSigner != null)
                SetCertificateConfig(certSigner);
        }

        /// <summary>
        /// Same as initializeTrans but for the signature fields, with an 8-letter id. It leaves
        /// idTrans, dateTrans, timeTrans and timeTransAlt unchanged.
        /// </summary>
        public void initializeSign(CertificateInfo certSigner)
        {
            DateTime now = DateTime.Now;           
            
            this.idSign = RandomString(8, true);                
            this.dateSign = now.Year.ToString("0000") + @"-" + now.Month.ToString("00") + @"-" + now.Day.ToString("00");
            this.timeSign = "h" + now.Hour.ToString("00") + @"m" + now.Minute.ToString("00") + @"s" + now.Second.ToString("00");

            if(certSigner != null)
                SetCertificateConfig(certSigner);
        }

        /// <summary>
        /// SubjectSign receives the full subject DN. NameSign receives the simple name that
        /// CryptoUtils extracts from the DN printed in reverse order. Both go through
        /// Utils.makeValidName because the %S and %N tokens put them into file names.
        /// </summary>
        private void SetCertificateConfig(CertificateInfo certSigner)
        {
            // calculate namesign, subjectsign from cert
            SubjectSign = Utils.makeValidName(certSigner.certificate.SubjectDN.ToString());
            NameSign = Utils.makeValidName(CryptoUtils.getSimpleName(certSigner.certificate.SubjectDN.ToString(true, X509Name.DefaultSymbols)));
        }

        private string RandomString(int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new SecureRandom();
            char ch;
            for (int i = 0; i < size; i++)
            {
                // 26 * NextDouble() is in [0, 26), so adding 65 and flooring gives 65 to 90, which
                // are the letters 'A' to 'Z'. For example, 0.5 gives floor(78.0) = 78, which is
                // 'N'.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }

        private string calculateExpression(string nameIn)
        {
            // Only these letters after % are tokens. Any other % sequence is copied into the name
            // as literal text.
            Regex reExp = new Regex("[%]([nxDHdhiISNfF])", RegexOptions.CultureInvariant);
            string exp = this.expression;

            // split name y extension

            Regex reExtension = new Regex ("^(.*)(\\.[^.]+)$", RegexOptions.CultureInvariant);
            string fileName, extension;
            // The pattern's greedy first group splits at the last dot: "report.v2.pdf" gives
            // "report.v2" and ".pdf", and ".bashrc" gives an empty name with extension ".bashrc".
            // A name without an extension part uses the whole name and an empty extension.
            Match m = reExtension.Match(nameIn);
            if (m.Groups.Count >= 3)
            {
                fileName = m.Groups[1].Captures[0].Value;
                extension = m.Groups[2].Captures[0].Value;
            }
            else
            {
                fileName = nameIn;
                extension = "";
            }


            MatchCollection mc = reExp.Matches(exp);

            int nextPos = 0;

            int nextGroup = 0;

            StringBuilder ret = new StringBuilder();

            string match = "";
            // Walks the token matches in order, copying the literal text between them and
            // replacing each token. For example, "%n_%f%x" with "doc.pdf" and a non-TST type gives
            // "doc_" + Lang.getString("signed") + ".pdf".
            do
            {
                if (nextGroup < mc.Count)
                {
                    if (mc[nextGroup].Index > nextPos)
                    {
                        ret.Append(exp.Substring(nextPos, mc[nextGroup].Index - nextPos));
                    }

                    match = mc[nextGroup].Groups[0].Captures[0].Value;
                    switch (match)
                    {
                        case "%n": ret.Append(fileName); break; // NN
                        case "%x":
                            if (changeExtensionXML2XSIG && extension.ToLower() == ".xml")
                                ret.Append(".xsig");
                            else
                                ret.Append(extension);
                            break; // X


                        case "%D": ret.Append(dateTrans); break;
                        case "%d": ret.Append(dateSign); break;
                        case "%H": ret.Append(timeTrans); break;
                        case "%h": ret.Append(timeSign); break;
                        case "%i": ret.Append(idSign); break;
                        case "%I": ret.Append(idTrans); break;
                        case "%S": ret.Append(SubjectSign); break; 
                        case "%N": ret.Append(NameSign); break;
                        
                        // For TST both %f and %F give the "timestamped" text; otherwise %f gives
                        // "signed" and %F gives "signed_by".
                        case "%f": // "firmado" / "sellado fecha"
                            {
                                if (this.type == ModoDeSalida.SignType.TST)
                                    ret.Append(Lang.getString("timestamped"));
                                else
                                    ret.Append(Lang.getString("signed"));
                            }
                            break;
                        case "%F": // firmado / sellado fecha 
                            {
                                if (this.type == ModoDeSalida.SignType.TST)
                                    ret.Append(Lang.getString("timestamped"));
                                else
                                    ret.Append(Lang.getString("signed_by"));
                            }
                            break;

                        default:
                            break;
                    }

                    // Moves past the token; the next pass copies any literal text up to the next
                    // match.
                    nextPos = mc[nextGroup].Index + match.Length;
                    nextGroup += 1;
                }
                else // last of matches, copy to end of line
                {
                    // After the last token, the rest of the template is copied. An empty template
                    // ends here at once and yields an empty name.
                    if (nextPos < exp.Length)
                        ret.Append(exp.Substring(nextPos, exp.Length - nextPos));
                    break;
                }
            } while (!(nextPos >= exp.Length));

            return ret.ToString();
        }
        /// <summary>
        /// Returns only the last path segment, which is the input file's name with its extension.
        /// </summary>
        private String getFilename(String path)
        {
            String dir = System.IO.Directory.GetParent(path).ToString();
            FileInfo fi = new FileInfo(path);
            String filename = fi.Name;
            return filename;
        }
        /// <summary>
        /// Returns null when no output folder is configured. The value "." means the input file's
        /// own folder.
        /// </summary>
        public string getPathSalida(string p, SignConfig sign)
        {            
            string pathOut = sign.genericConfig.PathCarpetaSalida;

            if (pathOut == null)
                return null;

            if (pathOut == ".")
            {
                pathOut = System.IO.Directory.GetParent(p).FullName;
            }

            // cambiar el nombre según el modo            
            string name = calculateExpression(getFilename(p));
            if (name == null)
                return null;

            // With CUSTODY mode, name already contains a backslash, so the result points into a
            // subfolder of pathOut.
            return pathOut + Path.DirectorySeparatorChar + name;
        }

        /// <summary>
        /// Detached results get an extra extension after the expanded name, for example
        /// "doc_signed.pdf.p7b" for CMS or "….tsr" for a timestamp. Embedded PDF and XML results
        /// keep the plain output path.
        /// </summary>
        public string getPathFirma(string p, SignConfig sign)
        {
            string ret = getPathSalida(p, sign);
            if (ret == null)
                return null;

            if (sign.signatureType == SignatureType.CmsDetached)
                ret += ".p7b";
            else if (sign.signatureType == SignatureType.TimeStampDetached)
                ret += ".tsr";           

            return ret;
        }

        internal void SetName(string name)
        {
            // Lets timestamping put the server name into NameSign, so the %N token shows it.
            NameSign = Utils.makeValidName(name);
            
        }

        /// <summary>
        /// Fields are copied directly, so a custom template survives even though the constructor
        /// first sets DEFAULT. The clone starts with changeExtensionXML2XSIG false, since that
        /// field is not copied.
        /// </summary>
        internal ModoDeSalida Clone()
        {
            ModoDeSalida m = new ModoDeSalida();
            m._expression = this._expression;
            m._iModeExpression = this._iModeExpression;

            m.dateSign = this.dateSign;
            m.dateTrans = this.dateTrans;
            m.idSign = this.idSign;
            m.idTrans = this.idTrans;
            m.NameSign = this.NameSign;
            m.SubjectSign = this.SubjectSign;
            m.timeSign = this.timeSign;
            m.timeTrans = this.timeTrans;
            m.timeTransAlt = this.timeTransAlt;
            m.type = this.type;

            return m;
        }


        /// <summary>
        /// Lets ICloneable callers get the same field copy as the internal Clone method.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }
}
