/*
 * Declares a document number type with no data, only a constructor.
 */
namespace com.dorbeza.meposconnect.qms.identifiers
{
    class GBEDocumentNumber
    {
        public GBEDocumentNumber()
        {
        }
    }
}
