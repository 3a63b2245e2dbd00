namespace com.dorbeza.meposconnect.byteLumpFramework
{
    /// <summary>
    /// A lump of bytes handed between processors.
    /// </summary>
    public class ByteLump
    {
        public byte[] payload;

        public ByteLump(byte[] payload)
        {
            this.payload = payload;
        }
    }
}
