/*
 * Fills in the header of a GAFAMessage through chained setters and encodes it into a link-layer
 * frame. The builder writes directly into the message passed to its constructor, so the caller's
 * object changes as well. build encodes with CRC enabled and a one-byte length field, the same
 * settings ResponseMatcher's decoder uses. It returns only the first output lump's payload.
 */
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.messages;
using com.dorbeza.meposconnect.byteLumpFramework;
namespace com.dorbeza.meposconnect.message
{
    public class MessageBuilder
    {

        public const byte NODE_MEPOS_HOST_DEVICE = 0x00;
        public const byte NODE_MEPOS_BRAIN_UNIT = 0x01;
        public const byte NODE_WIFI_MODULE = 0x03;

        public const byte CHANNEL_USB_LINK = 0x00;
        public const byte CHANNEL_USART0_WIFI = 0x01;
        public const byte CHANNEL_UART1_PRINTER = 0x02;
        public const byte CHANNEL_USART1_TOWER = 0x03;
        public const byte CHANNEL_SPI_UART_A_DE9 = 0x04;
        public const byte CHANNEL_SPI_UART_B_RJ45 = 0x05;
        public const byte CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS = 0x08;
        public const byte CHANNEL_IO_BUTTONS_LEDS = 0x0B;
        public const byte CHANNEL_CASH_DRAWER = 0x0C;

        /// <summary>
        /// Command byte values. ResponseMatcher also compares several of them with the type of
        /// decoded messages.
        /// </summary>
        public const byte GET_VERSION_COMMAND = 0x76;
        public const byte GET_SERIAL_NUMBER_COMMAND = 0x79;
        public const byte SET_SYSTEM_INFO_COMMAND = 0x59;
        public const byte GET_SYSTEM_INFO_COMMAND = 0x7A;
        public const byte GET_CLOCK_COMMAND = 0x6B;
        public const byte SET_CLOCK_COMMAND = 0x4B;
        public const byte NOTIFICATION_RAW_DATA = 0x4E;
        public const byte SET_PORT_CONTROL_STATE_COMMAND = 0x41;
        public const byte GET_PORT_CONTROL_STATE_COMMAND = 0x61;
        public const byte RESET_COMMAND = 0x47;
        public const byte PING_COMMAND = 0x70;
        public const byte DO_TEST_COMMAND = 0x54;
        public const byte GET_SET_REG_OR_IO_LEVEL = 0x49;

        private GAFAMessage msg;
        private MePOSLogger mLogger;
        public MessageBuilder(GAFAMessage message)
        {
            msg = message;
        }

        public MessageBuilder withSourceChannel(byte channel)
        {
            msg.setSourceChannel(channel);
            return this;
        }

        public MessageBuilder withSourceNode(byte node)
        {
            msg.setSourceNode(node);
            return this;
        }

        public MessageBuilder withDestinyChannel(byte channel)
        {
            msg.setDestChannel(channel);
            return this;
        }

        public MessageBuilder withDestinynode(byte node)
        {
            msg.setDestNode(node);
            return this;
        }

        public MessageBuilder withTagNumber(byte tagNumber)
        {
            msg.setTag(tagNumber);
            return this;
        }

        /// <summary>
        /// Keeps only the low 8 bits: a tag of 300 becomes 44.
        /// </summary>
        public MessageBuilder withTagNumber(int tagNumber)
        {
            return withTagNumber((byte)tagNumber);
        }

        public MessageBuilder withType(byte type)
        {
            msg.setType(type);
            return this;
        }

        public MessageBuilder withLogger(MePOSLogger log)
        {
            mLogger = log;
            return this;
        }

        /// <summary>
        /// Each call creates a fresh encoder, so build can be repeated after fields change. If the
        /// encoder returned no lumps, indexing element 0 would throw.
        /// </summary>
        public byte[] build()
        {
            LinkEncoder enc = new LinkEncoder();
            enc.setCRCEnable(true);
            enc.setLengthSize(1);
            ByteLump[] outLumps = enc.processByteLump(msg, 0);
            return outLumps[0].payload;
        }

    }
}
