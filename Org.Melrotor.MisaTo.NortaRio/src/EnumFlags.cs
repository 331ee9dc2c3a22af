/*
 * Wraps a flags enum value and works on it as an int. add ORs bits in, intersec keeps only the
 * shared bits, delete clears the given bits, and checkFlag tests for all or any of the given bits.
 * Enumerating the wrapper yields each set bit as its own T value, lowest first. Every operation
 * boxes T and unboxes it as int, so T must be an enum whose underlying type is int; any other type
 * makes the cast throw InvalidCastException.
 */
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public class EnumFlags<T> : System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable
    {
        public T enumValue;

        public void add(T flag)
        {
            int enumV = (int)(object)enumValue;
            int flagV = (int)(object)flag;
            enumV = enumV | flagV;
            enumValue = (T)(object)enumV;
        }
        public void intersec(T flag){
            int enumV = (int)(object)enumValue;
            int flagV = (int)(object)flag;
            enumV = enumV & flagV;
            enumValue = (T)(object)enumV;
        }
        public void delete(T flag)
        {
            int enumV = (int)(object)enumValue;
            int flagV = (int)(object)flag;
            // This clears exactly the bits present in both values. For example, value 0b0110 and
            // flag 0b0011 give 0b0110 ^ 0b0010 = 0b0100.
            enumV ^= enumV & flagV;
            enumValue = (T)(object)enumV;
        }

        public bool hasFlags()
        {
            int enumV = (int)(object)enumValue;
            return enumV != 0;
        }

        public void set(T flag)
        {
            enumValue = flag;
        }
                                                                                                                  
        public EnumFlags(T flag)
        {
            enumValue = flag;
        }

        /// <summary>
        /// enumValue stays at default(T), which is zero for an enum, so hasFlags returns false.
        /// </summary>
        public EnumFlags() { }

        /// <summary>
        /// A zero flag always passes, because x &amp; 0 equals 0.
        /// </summary>
        public bool checkFlag(T flag)
        {
            int intEnumValue = (int)(object)enumValue;

            int intFlag = (int)(object)flag;

            // Check all bits of enumFlag are set
            if ((intEnumValue & intFlag) == intFlag)
                return true;

            return false;
        }
        /// <summary>
        /// With oneFlagEnough false this is the all-bits check. With true, value 0b0101 and flag
        /// 0b0011 pass because bit 0 overlaps.
        /// </summary>
        public bool checkFlag(T flag, bool oneFlagEnough)
        {
            if (!oneFlagEnough)
                return this.checkFlag(flag);

            int intEnumValue = (int)(object)enumValue;

            int intFlag = (int)(object)flag;


            // Check any bit of enumFlag is set
            if ((intEnumValue & intFlag) != 0)
                return true;

            return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            int intEnumValue = (int)(object)enumValue;
            // Each bit found is subtracted until flags reaches zero; for example, 0b1010 yields 2
            // and then 8. A negative value, with the high bit set, yields nothing because the loop
            // requires flags > 0.
            for (int flags = intEnumValue, bitPosition = 0; flags > 0; bitPosition++)
            {
                int flagOnly = flags & (1 << bitPosition);
                if (flagOnly != 0)
                {
                    yield return (T)(object)flagOnly;
                    flags -= flagOnly;
                }
            }
        }
    }
}
