/*
 * Names the six kinds of line a receipt can hold.
 */
namespace com.dorbeza.meposconnect
{
    public enum MePOSReceiptLineType
    {
        TEXT,
        PRICE,
        IMAGE,
        SINGLE_CHAR,
        BARCODE,
        FEED
    }
}
