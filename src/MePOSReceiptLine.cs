namespace com.dorbeza.meposconnect
{

    // Receipt line: base of all the lines of a receipt.
    public class MePOSReceiptLine {

        /// <summary>
        /// Every subclass sets this in its constructors, and it decides how the line is composed.
        /// </summary>
        public MePOSReceiptLineType lineType;

        // Constructor
        public MePOSReceiptLine() {}

    }

}
