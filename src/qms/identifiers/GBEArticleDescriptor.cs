/*
 * Declares an empty article descriptor type that has only a parameterless constructor.
 */
namespace com.dorbeza.meposconnect.qms.identifiers
{
    internal class GBEArticleDescriptor
    {
        public GBEArticleDescriptor()
        {
        }
    }
}
