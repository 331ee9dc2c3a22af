namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Text of the visible PDF signature: the default text, the user's custom text with macros, or
    /// no text (only the background image).
    /// </summary>
    public enum PdfSigTextType
    {
        DEFAULT,
        CUSTOM,
        ONLY_IMAGE
    }
}
