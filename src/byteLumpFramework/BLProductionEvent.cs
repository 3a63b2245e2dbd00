namespace com.dorbeza.meposconnect.byteLumpFramework
{
    /// <summary>
    /// A lump produced on a channel, with the reference number it travels under.
    /// </summary>
    public class BLProductionEvent
    {
        public ByteLump byteLump;
        public int reference;

        public BLProductionEvent(ByteLump byteLump, int reference)
        {
            this.byteLump = byteLump;
            this.reference = reference;
        }
    }
}
