namespace com.dorbeza.meposconnect.messages
{
    /// <summary>
    /// Raw data for the destination channel (type 0x4E).
    /// </summary>
    public class SwitchDataMessage : GAFAMessage
    {
        public const byte TYPE = 0x4E;

        public SwitchDataMessage(byte[] content) : base(TYPE, content)
        {
        }
    }
}
