/*
 * Turns characters the target encoding cannot hold into numeric character references. On each
 * unencodable character or surrogate pair, the encoder calls Fallback, which builds the reference
 * string and rewinds position to zero. The encoder then drains it through GetNextChar while
 * Remaining is above zero. A surrogate pair becomes a single reference: U+1F600 gives "&#128512;",
 * nine characters.
 */
using System.Text;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// Encoder fallback for writing XML text: a character the target encoding cannot hold is
    /// written as a numeric character reference ("&#233;"), which an XML parser reads back as the
    /// same character.
    /// </summary>
    public class XMLEncoderFallback : EncoderFallback
    {
        /// <summary>
        /// The longest reference, "&#1114111;".
        /// </summary>
        public override int MaxCharCount
        {
            get
            {
                return 10;
            }
        }

        public override EncoderFallbackBuffer CreateFallbackBuffer()
        {
            return new XMLEncoderFallbackBuffer();
        }

        private class XMLEncoderFallbackBuffer : EncoderFallbackBuffer
        {
            private string replacement = "";
            private int position = 0;

            public override bool Fallback(char charUnknown, int index)
            {
                return setReplacement(charUnknown);
            }

            public override bool Fallback(char charUnknownHigh, char charUnknownLow, int index)
            {
                // ConvertToUtf32 throws ArgumentOutOfRangeException when the two chars are not a
                // valid high/low pair.
                return setReplacement(char.ConvertToUtf32(charUnknownHigh, charUnknownLow));
            }

            private bool setReplacement(int codePoint)
            {
                // The code point is written in decimal, so '€' (8364) becomes "&#8364;", seven
                // characters.
                replacement = "&#" + codePoint + ";";
                position = 0;
                return true;
            }

            public override char GetNextChar()
            {
                // Once the replacement is drained, '\0' is returned, which signals its end.
                return position < replacement.Length ? replacement[position++] : '\0';
            }

            public override bool MovePrevious()
            {
                // Lets the encoder step back one character; it returns false at the start of the
                // replacement.
                if (position == 0) return false;
                position--;
                return true;
            }

            public override int Remaining
            {
                get
                {
                    return replacement.Length - position;
                }
            }

            public override void Reset()
            {
                replacement = "";
                position = 0;
            }
        }
    }
}
