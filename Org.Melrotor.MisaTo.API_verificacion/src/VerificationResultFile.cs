/*
 * Builds the result for one file: its type and the verification data of every signer that applies
 * to it. Signers come from the file's own signature container and, for a document, from each
 * linked FileData2. Each signer is wrapped by Verification.GetDatosVerificacion.
 */
using System.Collections.Generic;

using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;

namespace Org.Melrotor.MisaTo.API_verificacion
{
    public class VerificationResultFile
    {

        string filePath;

        public typeResult type;
        public List<DatosVerificacion> data;

        /// <summary>
        /// Flattens the signers of all CMS objects in the container and skips null lists. Any
        /// exception, including one from a null container, returns the signers gathered so far.
        /// </summary>
        private static List<ICmsSigner> GetSigners(firmaContenedor f)
        {
            List<ICmsSigner> a = new List<ICmsSigner>();
            try
            {
                if (f.myCms != null)
                {
                    foreach(ICms cms in f.myCms)
                    {
                        List<ICmsSigner> s = cms.getSigners();
                        if (s != null)
                        {
                            foreach (ICmsSigner s1 in s)
                                a.Add(s1);
                        }
                    }
                }
            }
            catch { }
            return a;
        }

        /// <summary>
        /// Document takes precedence over Sign, so a file flagged as both is reported as Document.
        /// An exception leaves type as determined so far and data partly filled, instead of failing
        /// the constructor.
        /// </summary>
        public VerificationResultFile(Verification ver, FileData2 f)
        {
            data = new List<DatosVerificacion>();
            typeResult t = typeResult.unknown ;

            filePath = f.filePath;
            try
            {
                if (f.checkProcessAsFile())
                {
                    t = typeResult.Document;
                }
                else if (f.checkProcessAsSign())
                {
                    t = typeResult.Sign;
                }
                // Own signers are read whenever the type is known or a container exists, so for an
                // unknown file with no container the list stays empty.
                if ((t == typeResult.Document) || (t == typeResult.Sign) || (f.firmaAsociada != null))
                {
                    foreach (ICmsSigner sig in GetSigners(f.firmaAsociada))
                        data.Add(ver.GetDatosVerificacion(sig));
                }
                if ((t == typeResult.Document) && (f.linkedFData != null))
                {
                    foreach (FileData2 linked in f.linkedFData)
                    {
                        foreach (ICmsSigner sig in GetSigners(linked.firmaAsociada))
                            data.Add(ver.GetDatosVerificacion(sig));
                    }
                }
            }
            catch { }
            this.type = t;
     
        }
    }


}
