/*
 * Keeps one consumer list per channel; the number of channels is fixed at construction. A subclass
 * calls fireEventsForChannel, which builds a new event for each consumer and notifies the
 * consumers in the order they were added.
 */
using System.Collections.Generic;

namespace com.dorbeza.meposconnect.byteLumpFramework
{
    /// <summary>
    /// Hands each produced lump to the consumers attached to its output channel.
    /// </summary>
    public abstract class AbstractBLProducer
    {
        private List<BLConsumer>[] consumers;

        public AbstractBLProducer(int numberOfChannels)
        {
            consumers = new List<BLConsumer>[numberOfChannels];
            for (int i = 0; i < numberOfChannels; i++)
            {
                consumers[i] = new List<BLConsumer>();
            }
        }

        public void addConsumer(int channel, BLConsumer consumer)
        {
            // A channel outside 0 to numberOfChannels-1 throws IndexOutOfRangeException, and the
            // same consumer added twice is notified twice.
            consumers[channel].Add(consumer);
        }

        protected void fireEventsForChannel(int channel, ByteLump byteLump)
        {
            foreach (BLConsumer consumer in consumers[channel])
            {
                // The event's reference is set to the channel number.
                consumer.blProcessingPerformed(new BLProductionEvent(byteLump, channel));
            }
        }
    }
}
