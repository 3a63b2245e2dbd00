using System.Collections.Generic;

namespace com.dorbeza.meposconnect
{

    // A mePOS printer receipt
    public class MePOSReceipt {

        /// <summary>
        /// Lines print in the order added; null is not rejected.
        /// </summary>
        private List<MePOSReceiptLine> lines;
    
        // Receipt constructor
        public MePOSReceipt() {
            lines = new List<MePOSReceiptLine>();
        }
    
        // Retrieve the formatted line. For internal use only
        protected internal List<MePOSReceiptLine> getLines() {
            return lines;
        }
    
        // Add a print line in the receipt
        public void addLine(MePOSReceiptLine line)
        {
            lines.Add(line);
        }

        // Get cut type
        private int cutType;

        // Get cut type
        public int getCutType()
        {
            return cutType;
        }

        // Set cut type
        public void setCutType(int cutType)
        {
            this.cutType = cutType;
        }

        // PrintLogo status
        private bool printLogo = true;

        // Get PrintLogo status
        private bool getLogoPrintStatus()
        {
            return printLogo;
        }

        // Set PrintLogo status
        private void setLogoPrintStatus(bool printLogo)
        {
            this.printLogo = printLogo;
        }

        /// <summary>
        /// Default 0 (no feed before the receipt) and 12 after it. The units are those
        /// ReceiptComposer uses.
        /// </summary>
        private int headerFeed = 0;

        // Get headerFeed status
        public int getHeaderFeed()
        {
            return headerFeed;
        }

        // Set headerFeed status
        public void setHeaderFeed(int headerFeed)
        {
            this.headerFeed = headerFeed;
        }

      

        private int footerFeed = 12;
        // Get footerFeed status
        public int getFooterFeed()
        {
            return footerFeed;
        }

        // Set feed status
        public void setFooterFeed(int footerFeed)
        {
            this.footerFeed = footerFeed;
        }
    }

}
