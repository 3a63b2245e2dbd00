using com.dorbeza.meposconnect.message;

namespace com.dorbeza.meposconnect.messages
{
    /// <summary>
    /// Raw data for the destination channel (type 0x4E).
    /// </summary>
    public class SwitchDataMessage : GAFAMessage
    {
        public SwitchDataMessage(byte[] content) : base(MessageBuilder.NOTIFICATION_RAW_DATA, content)
        {
        }
    }
}
