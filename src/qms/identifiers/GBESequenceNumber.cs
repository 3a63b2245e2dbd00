/*
 * Wraps a long sequence value, set to zero by the protected constructor, and exposes it through
 * numeric conversion methods and a hash code. Only subclasses can create instances.
 */
using System;

namespace com.dorbeza.meposconnect.qms.identifiers
{
    class GBESequenceNumber
    {

        private const long serialVersionUID = 7993164850056830217L;

        public const long MIN_VALUE = 0L;

        public const long MAX_VALUE = 9999L;

        private const int NO_OF_CHAR = 4;

        protected long value;

        public static String toString(GBESequenceNumber gbesn)
        {
            return "";
        }

        protected GBESequenceNumber()
        {
            value = 0L;
        }

        /// <summary>
        /// The narrowing conversions keep only the low bits; for example, a value of 300 gives byte
        /// 44.
        /// </summary>
        public byte byteValue()
        {
            return (byte)value;
        }

        public short shortValue()
        {
            return (short)value;
        }

        public int intValue()
        {
            return (int)value;
        }

        public long longValue()
        {
            return value;
        }

        public double doubleValue()
        {
            return value;
        }

        public float floatValue()
        {
            return value;
        }

        public String toString()
        {
            return toString(this);
        }
        /// <summary>
        /// The hash code is the value truncated to 32 bits, so values differing only above bit 31
        /// share a hash.
        /// </summary>
        public int hashCode()
        {
            return (Int32)value;
        }
    }

}
