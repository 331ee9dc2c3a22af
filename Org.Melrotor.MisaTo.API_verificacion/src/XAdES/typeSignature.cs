/*
 * Lists XML signature families and declares ObjSigned, which yields signed bytes, MIME type and
 * file name.
 */
using Org.Melrotor.MisaTo.API_verificacion.Common;


namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    public enum typeSignature { Unknown, XmlDSig, XAdES, EcoFirma, AFirma, OASIS }

    public interface ObjSigned
    {
        byte[] getData();

        string getMimeType();

        string getFileName();
    }

}
