using System.IO;
using com.dorbeza.meposconnect.byteLumpFramework;

namespace com.dorbeza.meposconnect.linklayer
{
    /// <summary>
    /// Frames one message as 0x7E, body, 0x7E. The body is the payload length (big-endian, in
    /// lengthSize bytes, keeping the low bytes that fit), the payload and, when CRC is on, the
    /// CRC-16/CCITT of length and payload. Inside the body 0x7E and 0x7D are escaped as 0x7D
    /// followed by the byte XOR 0x20. Each message gives exactly one lump, whatever its size.
    /// </summary>
    public class LinkEncoder : AbstractBLProcessor
    {
        public const byte FLAG = 0x7E;
        public const byte ESCAPE = 0x7D;
        public const byte ESCAPE_XOR = 0x20;

        private bool crcEnable = true;
        private int lengthSize = 1;

        public LinkEncoder() : base(1)
        {
        }

        public void setCRCEnable(bool crcEnable)
        {
            this.crcEnable = crcEnable;
        }

        public void setLengthSize(int lengthSize)
        {
            this.lengthSize = lengthSize;
        }

        public override ByteLump[] processByteLump(ByteLump bl, int i)
        {
            byte[] payload = bl.payload;
            byte[] body = new byte[lengthSize + payload.Length + (crcEnable ? 2 : 0)];
            for (int n = 0; n < lengthSize; n++)
            {
                body[n] = (byte)(payload.Length >> (8 * (lengthSize - 1 - n)));
            }
            System.Array.Copy(payload, 0, body, lengthSize, payload.Length);
            if (crcEnable)
            {
                int crc = crc16(body, lengthSize + payload.Length);
                body[body.Length - 2] = (byte)(crc >> 8);
                body[body.Length - 1] = (byte)crc;
            }

            MemoryStream frame = new MemoryStream(body.Length + 16);
            frame.WriteByte(FLAG);
            foreach (byte b in body)
            {
                if (b == FLAG || b == ESCAPE)
                {
                    frame.WriteByte(ESCAPE);
                    frame.WriteByte((byte)(b ^ ESCAPE_XOR));
                }
                else
                {
                    frame.WriteByte(b);
                }
            }
            frame.WriteByte(FLAG);
            return new ByteLump[] { new ByteLump(frame.ToArray()) };
        }

        public override int determineOutChannel(ByteLump inbl, ByteLump outbl, int i)
        {
            return 0;
        }

        /// <summary>
        /// CRC-16/CCITT: polynomial 0x1021, initial value 0xFFFF, over the first count bytes.
        /// </summary>
        public static int crc16(byte[] data, int count)
        {
            int crc = 0xFFFF;
            for (int n = 0; n < count; n++)
            {
                crc ^= data[n] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }
            return crc;
        }
    }
}
