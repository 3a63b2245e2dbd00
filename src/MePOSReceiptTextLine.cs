/*
 * Receipt line holding one piece of text with style, size and position codes, tagged TEXT so it
 * can be told apart from other lines; setText replaces all four values at once.
 */
namespace com.dorbeza.meposconnect
{
    // Receipt line: This line is used for print text.
    public class MePOSReceiptTextLine : MePOSReceiptLine {

        public MePOSReceiptTextLine() {
            this.lineType = MePOSReceiptLineType.TEXT;
        }

        public MePOSReceiptTextLine(string text, int style, int size, int position) {
            this.lineType = MePOSReceiptLineType.TEXT;
            this.text = text;
            this.style = style;
            this.size = size;
            this.position = position;
        }

        /// <summary>
        /// A line built with the parameterless constructor has empty text and all three codes at 0.
        /// </summary>
        public string text="";
        public int style;
        public int size;
        public int position;

        // Set the text and its style
        public void setText(string text, int style, int size, int position) {
            this.text = text;
            this.style = style;
            this.size = size;
            this.position = position;
        }

    }

}
