/*
 * Receives each event a producer fires on a channel it was added to.
 */
namespace com.dorbeza.meposconnect.byteLumpFramework
{
    public interface BLConsumer
    {
        void blProcessingPerformed(BLProductionEvent e);
    }
}
