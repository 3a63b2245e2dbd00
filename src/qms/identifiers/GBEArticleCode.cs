/*
 * Pairs an article descriptor with a sequence number; the protected constructor lets only
 * subclasses create instances.
 */
namespace com.dorbeza.meposconnect.qms.identifiers
{
    internal class GBEArticleCode
    {

        public GBEArticleDescriptor articleCode;
        public GBESequenceNumber articleSequence;

        protected GBEArticleCode(GBEArticleDescriptor ac, GBESequenceNumber asq)
        {
            this.articleCode = ac;
            this.articleSequence = asq;
        }

    }
}
