namespace com.dorbeza.meposconnect
{

    // Receipt line: Fill the rest of the line with a character
    public class MePOSReceiptSingleCharLine : MePOSReceiptLine {

        public MePOSReceiptSingleCharLine() {
            this.lineType = MePOSReceiptLineType.SINGLE_CHAR;
        }

        /// <summary>
        /// The printer fills the rest of the line with chr; its default is '\0'.
        /// </summary>
        public MePOSReceiptSingleCharLine(char chr) {
            this.lineType = MePOSReceiptLineType.SINGLE_CHAR;
            this.chr = chr;
        }

        public char chr;

        // Set the character
        public void setChar(char chr) {
            this.chr = chr;
        }

    }

}
