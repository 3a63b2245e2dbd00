using com.dorbeza.meposconnect.message;

namespace com.dorbeza.meposconnect.messages
{
    /// <summary>
    /// Type 0x49. The content holds, each field big-endian: the diagnostic LED colour codes (4
    /// bytes, 2 bits a position, position 0 in the lowest bits), the mask of diagnostic positions
    /// written (2 bytes), the cosmetic LED bits (2 bytes, bit per index) and the mask of cosmetic
    /// bits written (2 bytes). The hub changes only what a mask names.
    /// </summary>
    public class SetIOStateMessage : GAFAMessage
    {
        public const int CONTENT_SIZE = 10;
        private const int POS_DIAGNOSTIC = HEADER_SIZE;
        private const int POS_DIAGNOSTIC_MASK = HEADER_SIZE + 4;
        private const int POS_COSMETIC = HEADER_SIZE + 6;
        private const int POS_COSMETIC_MASK = HEADER_SIZE + 8;

        public SetIOStateMessage() : base(MessageBuilder.GET_SET_REG_OR_IO_LEVEL, new byte[CONTENT_SIZE])
        {
        }

        public void setDiagnosticLEDBitField(int position, int colour)
        {
            long colours = readField(POS_DIAGNOSTIC, 4) & ~(3L << (2 * position));
            writeField(POS_DIAGNOSTIC, 4, colours | ((long)(colour & 3) << (2 * position)));
            writeField(POS_DIAGNOSTIC_MASK, 2, readField(POS_DIAGNOSTIC_MASK, 2) | (1L << position));
        }

        public void setCosmeticLEDBitField(int bit, int value)
        {
            long bits = readField(POS_COSMETIC, 2) & ~(1L << bit);
            writeField(POS_COSMETIC, 2, bits | ((long)(value & 1) << bit));
            writeField(POS_COSMETIC_MASK, 2, readField(POS_COSMETIC_MASK, 2) | (1L << bit));
        }

        private long readField(int offset, int size)
        {
            long value = 0;
            for (int n = 0; n < size; n++)
            {
                value = (value << 8) | payload[offset + n];
            }
            return value;
        }

        private void writeField(int offset, int size, long value)
        {
            for (int n = 0; n < size; n++)
            {
                payload[offset + n] = (byte)(value >> (8 * (size - 1 - n)));
            }
        }
    }
}
