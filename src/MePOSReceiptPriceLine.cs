namespace com.dorbeza.meposconnect
{

    // Receipt line: This line is used for print text.
    // Sometimes it is necessary to print two texts in a single line, one aligned to the left
    // and the other aligned to the right of the text line.
    public class MePOSReceiptPriceLine : MePOSReceiptLine {

        public MePOSReceiptPriceLine() {
            this.lineType = MePOSReceiptLineType.PRICE;
        }

        public MePOSReceiptPriceLine(string leftText, int leftStyle, string rightText, int rightStyle) {
            this.lineType = MePOSReceiptLineType.PRICE;
            this.leftText = leftText;
            this.leftStyle = leftStyle;
            this.rightText = rightText;
            this.rightStyle = rightStyle;
        }

        /// <summary>
        /// Defaults to empty so that an unset side prints nothing.
        /// </summary>
        public string leftText = "";
        public string rightText = "";
        public int leftStyle;
        public int rightStyle;

        // Set the left text and its style
        public void setLeftText(string leftText, int style) {
            this.leftText = leftText;
            this.leftStyle = style;
        }

        // Set the right text and its style
        public void setRightText(string rightText, int style) {
            this.rightText = rightText;
            this.rightStyle = style;
        }

    }

}
