namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// Content signed in one of the special formats (@Firma, EcoFirma), as found in the document.
    /// integrity stays true until a check of the format fails.
    /// </summary>
    public class SpecialSigned : ObjSigned
    {
        public byte[] data;
        public string mimeType = "application/octet-stream";
        public string nameFound;
        public bool integrity = true;

        public byte[] getData()
        {
            return data;
        }

        public string getMimeType()
        {
            return mimeType;
        }

        public string getFileName()
        {
            return nameFound;
        }
    }
}
