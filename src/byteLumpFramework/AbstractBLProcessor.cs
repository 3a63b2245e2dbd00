/*
 * Acts as both a consumer and a producer of byte lumps. Each incoming event's lump is processed
 * with the event's reference into zero or more results, and each result is fired on the channel
 * chosen for that result. A null or empty result array fires nothing.
 */
namespace com.dorbeza.meposconnect.byteLumpFramework
{
    public abstract class AbstractBLProcessor : AbstractBLProducer, BLConsumer
    {

        public AbstractBLProcessor(int i) : base(i)
        {

        }

        public abstract ByteLump[] processByteLump(ByteLump bl, int i);

        public abstract int determineOutChannel(ByteLump inbl, ByteLump outbl, int i);

        public void blProcessingPerformed(BLProductionEvent e)
        {


            ByteLump[] resultBls = this.processByteLump(e.byteLump, e.reference);
            if (resultBls != null && resultBls.Length > 0)
            {
                foreach (var resultBl in resultBls)
                {
                    int resultChannel = this.determineOutChannel(e.byteLump, resultBl, e.reference);
                    this.fireEventsForChannel(resultChannel, resultBl);
                }
            }
        }
    }

}
