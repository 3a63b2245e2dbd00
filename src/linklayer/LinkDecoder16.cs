using System.Collections.Generic;
using System.IO;
using com.dorbeza.meposconnect.byteLumpFramework;

namespace com.dorbeza.meposconnect.linklayer
{
    /// <summary>
    /// Returns the payload of every valid frame in a lump, in order (see LinkEncoder for the
    /// frame). Bytes outside frames, such as the zero fill of a read buffer, are skipped, and a
    /// frame whose length or CRC does not match is dropped. CRC is on and the length takes one
    /// byte unless set otherwise.
    /// </summary>
    public class LinkDecoder16 : AbstractBLProcessor
    {
        private bool crcEnable = true;
        private int lengthSize = 1;

        public LinkDecoder16() : base(1)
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
            byte[] data = bl.payload;
            List<ByteLump> result = new List<ByteLump>();
            int start = System.Array.IndexOf(data, LinkEncoder.FLAG);
            while (start >= 0)
            {
                int end = System.Array.IndexOf(data, LinkEncoder.FLAG, start + 1);
                if (end < 0)
                {
                    break;
                }
                byte[] payload = decodeBody(data, start + 1, end);
                if (payload != null)
                {
                    result.Add(new ByteLump(payload));
                    end = System.Array.IndexOf(data, LinkEncoder.FLAG, end + 1);
                }
                // A frame that did not decode may end where the next one starts.
                start = end;
            }
            return result.ToArray();
        }

        public override int determineOutChannel(ByteLump inbl, ByteLump outbl, int i)
        {
            return 0;
        }

        /// <summary>
        /// Unescapes data[from..to) and checks it; null when the body is not a valid frame.
        /// </summary>
        private byte[] decodeBody(byte[] data, int from, int to)
        {
            MemoryStream body = new MemoryStream(to - from);
            for (int n = from; n < to; n++)
            {
                if (data[n] == LinkEncoder.ESCAPE && n + 1 < to)
                {
                    body.WriteByte((byte)(data[++n] ^ LinkEncoder.ESCAPE_XOR));
                }
                else
                {
                    body.WriteByte(data[n]);
                }
            }
            byte[] bytes = body.ToArray();
            int crcSize = crcEnable ? 2 : 0;
            int payloadLength = bytes.Length - lengthSize - crcSize;
            if (payloadLength < 0)
            {
                return null;
            }
            for (int n = 0; n < lengthSize; n++)
            {
                if (bytes[n] != (byte)(payloadLength >> (8 * (lengthSize - 1 - n))))
                {
                    return null;
                }
            }
            if (crcEnable)
            {
                int crc = LinkEncoder.crc16(bytes, bytes.Length - 2);
                if (bytes[bytes.Length - 2] != (byte)(crc >> 8) || bytes[bytes.Length - 1] != (byte)crc)
                {
                    return null;
                }
            }
            byte[] payload = new byte[payloadLength];
            System.Array.Copy(bytes, lengthSize, payload, 0, payloadLength);
            return payload;
        }
    }
}
