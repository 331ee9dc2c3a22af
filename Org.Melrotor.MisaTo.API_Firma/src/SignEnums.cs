/*
 * Declares the shared enumerations for operation kind, CMS profile, signature kind and per-file
 * processing status, plus the callback shape used to report a file's status change.
 */
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using System.Xml.XPath;
using Org.BouncyCastle.Asn1.X500;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;
namespace Org.Melrotor.MisaTo.API_Firma
{
    public delegate void DelegateNotifyStatus(string path, status st, string errorDetail);
    /// <summary>
    /// Undefined is 0, the default value of an uninitialised field, in each of the three enums that
    /// have it.
    /// </summary>
    public enum OperationType
    {
        Undefined = 0,
        TimeStamp = 1,
        Signature = 2
    }
    public enum CMSType
    {
        Undefined = 0,
        PKCS7 = 1,
        CAdES_BES = 2,
        CAdES_C = 3,
        CAdES_XL = 4
    }
    public enum SignatureType
    {
        Undefined = 0,
        TimeStampDetached = 1,
        CmsDetached = 2,
        PDFSignature = 3,
        PDFTimeStamp = 4,
        XMLSignature = 5
    }
    /// <summary>
    /// Values run from 0 to 4 in declared order; TimeStampEngine moves a file from PROCESSING to
    /// FINISHED or ERROR.
    /// </summary>
    public enum status
    {
        START,
        PROCESSING,
        SIGNING,
        FINISHED,
        ERROR
    }
}
