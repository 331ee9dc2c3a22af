using System.IO;
using System.Security.Cryptography;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    /// <summary>
    /// Read-only stream that decodes the Base64 text of the stream it wraps; whitespace and line
    /// breaks are skipped. Closing it closes the wrapped stream.
    /// </summary>
    public class Base64StreamReader : CryptoStream
    {
        public Base64StreamReader(Stream stream)
            : base(stream, new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces), CryptoStreamMode.Read)
        {
        }
    }
}
