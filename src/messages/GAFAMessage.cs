/*
 * Gives named access to the seven header bytes of a hub message and builds command payloads for
 * subclasses. Addresses and tag stay zero until the setters change them. Received bytes are
 * wrapped as they are, so the getters assume a payload of at least seven bytes.
 */
using com.dorbeza.meposconnect.byteLumpFramework;

namespace com.dorbeza.meposconnect.messages
{
    /// <summary>
    /// A hub message. The payload is a 7-byte header, then the message-specific content:
    /// destination node, destination channel, source node, source channel, tag, flags (bit 0 set
    /// for a command) and type. Messages built here are commands from node 0, channel 0.
    /// </summary>
    public class GAFAMessage : ByteLump
    {
        public const int HEADER_SIZE = 7;
        private const int POS_DEST_NODE = 0;
        private const int POS_DEST_CHANNEL = 1;
        private const int POS_SOURCE_NODE = 2;
        private const int POS_SOURCE_CHANNEL = 3;
        private const int POS_TAG = 4;
        private const int POS_FLAGS = 5;
        private const int POS_TYPE = 6;
        private const byte FLAG_COMMAND = 0x01;

        /// <summary>
        /// Wraps received bytes, header included.
        /// </summary>
        public GAFAMessage(byte[] payload) : base(payload)
        {
        }

        /// <summary>
        /// The new array is zero-filled, so the message carries tag 0 and node and channel 0 in
        /// every address field until they are set. For example, type 0x4E with 3 content bytes
        /// gives a 10-byte payload.
        /// </summary>
        protected GAFAMessage(byte type, byte[] content) : base(new byte[HEADER_SIZE + content.Length])
        {
            payload[POS_FLAGS] = FLAG_COMMAND;
            payload[POS_TYPE] = type;
            System.Array.Copy(content, 0, payload, HEADER_SIZE, content.Length);
        }

        public byte getDestNode() { return payload[POS_DEST_NODE]; }

        public byte getDestChannel() { return payload[POS_DEST_CHANNEL]; }

        public byte getSourceNode() { return payload[POS_SOURCE_NODE]; }

        public byte getTag() { return payload[POS_TAG]; }

        public byte getType() { return payload[POS_TYPE]; }

        public bool isCommand() { return (payload[POS_FLAGS] & FLAG_COMMAND) != 0; }

        public void setDestNode(byte node) { payload[POS_DEST_NODE] = node; }

        public void setDestChannel(byte channel) { payload[POS_DEST_CHANNEL] = channel; }

        public void setSourceNode(byte node) { payload[POS_SOURCE_NODE] = node; }

        public void setSourceChannel(byte channel) { payload[POS_SOURCE_CHANNEL] = channel; }

        public void setTag(byte tag) { payload[POS_TAG] = tag; }

        public void setType(byte type) { payload[POS_TYPE] = type; }

        public void setCommand(bool command)
        {
            // Only bit 0 changes and the other flag bits are kept; for example, clearing on flags
            // 0x03 gives 0x02.
            payload[POS_FLAGS] = (byte)(command ? payload[POS_FLAGS] | FLAG_COMMAND : payload[POS_FLAGS] & ~FLAG_COMMAND);
        }

        public byte[] getMessageSpecificContent()
        {
            // Returns everything after the header. A payload shorter than seven bytes gives an
            // empty array instead of a negative size: 5 bytes give length 0, so the copy starts at
            // index 5 and moves nothing.
            byte[] content = new byte[System.Math.Max(0, payload.Length - HEADER_SIZE)];
            System.Array.Copy(payload, payload.Length - content.Length, content, 0, content.Length);
            return content;
        }
    }
}
