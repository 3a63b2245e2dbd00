using System.Drawing;

namespace com.dorbeza.meposconnect
{

    // Receipt line: print an image on paper
    public class MePOSReceiptImageLine : MePOSReceiptLine {
    
        /// <summary>
        /// The bitmap is held by reference, not copied; the caller must keep it alive until the
        /// receipt is composed.
        /// </summary>
        protected internal Bitmap image;
    
        // Constructor
        public MePOSReceiptImageLine() {
            this.lineType = MePOSReceiptLineType.IMAGE;
        }

        // Constructor
        public MePOSReceiptImageLine(Bitmap image) {
            this.lineType = MePOSReceiptLineType.IMAGE;
            setImage(image);
        }
    
        // Set the image
        public void setImage(Bitmap image) {
            this.image = image;
        }
    
    }

}
