namespace com.dorbeza.meposconnect
{

    // Receipt line: paper feed n lines
    public class MePOSReceiptFeedLine : MePOSReceiptLine {
    
		// Constructor
        public MePOSReceiptFeedLine() {
            this.lineType = MePOSReceiptLineType.FEED;
        }

		// Constructor
        public MePOSReceiptFeedLine(int lines) {
            this.lineType = MePOSReceiptLineType.FEED;
            this.lines = lines;
        }

        // Get the number of line feeds
        public int lines;
    
        // Set the number of line feeds
        public void setLines(int lines) {
            this.lines = lines;
        }
    
    }

}
