/*
 * Receipt line for a barcode, tagged BARCODE by both constructors; callers fill in type and data,
 * while hri defaults to 2.
 */
namespace com.dorbeza.meposconnect
{

    public class MePOSReceiptBarcodeLine : MePOSReceiptLine {

        private const int HEIGHT_RATIO = 154;

        public MePOSReceiptBarcodeLine() {
            this.lineType = MePOSReceiptLineType.BARCODE;
        }

        public MePOSReceiptBarcodeLine(int type, string data) {
            this.lineType = MePOSReceiptLineType.BARCODE;
            this.type = type;
            this.data = data;
        }

        public int type;
        public string data;
        public int hri = 2;
        /// <summary>
        /// Height is kept divided by HEIGHT_RATIO, so the default is 54.0 / 154, about 0.351.
        /// </summary>
        public double height = 54.0 / HEIGHT_RATIO;

        public void setType(int type) {
            this.type = type;
        }

        public void setData(string data) {
            this.data = data;
        }

    }

}
