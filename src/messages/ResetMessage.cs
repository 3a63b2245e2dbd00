using com.dorbeza.meposconnect.message;

namespace com.dorbeza.meposconnect.messages
{
    /// <summary>
    /// Type 0x47 with size content bytes, all zero until set. To the administration channel,
    /// content byte 4 selects the network module's mode: 0x02 command (AT) mode, 0x12 normal.
    /// </summary>
    public class ResetMessage : GAFAMessage
    {
        public ResetMessage(int size) : base(MessageBuilder.RESET_COMMAND, new byte[size])
        {
        }

        public void setByteValue(int index, int value)
        {
            payload[HEADER_SIZE + index] = (byte)value;
        }
    }
}
