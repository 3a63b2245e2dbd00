using System.Collections.Generic;
using System.Threading;

namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// The queues and flags are static, so every instance shares one queue and one timer. Receipt
    /// and callback queues must stay in step: every enqueue and dequeue happens in pairs, under a
    /// lock on QUEUE.
    /// </summary>
    public class PrinterQueue {

        private static Queue<MePOSReceipt> QUEUE = new Queue<MePOSReceipt>();

        private static Queue<MePOSPrinterCallback> CALLBACK_QUEUE = new Queue<MePOSPrinterCallback>();

        private MePOSPrinterController mePOSPrinterController;

        public static bool IS_PRINTING = false;

        private static Timer EXECUTOR_SERVICE;

        private static int numberOfRetries = 0;

        private static int MAX_NUM_RETRIES = 30;


        public PrinterQueue(MePOSPrinterController controller) {
            mePOSPrinterController = controller;
        }

        public int addToQueue(MePOSReceipt receipt)
        {
            return addToQueue(receipt, null);
        }

        public int addToQueue(MePOSReceipt receipt, MePOSPrinterCallback callback)
        {

            int retValue = 1;

            try {
                lock (QUEUE) {
                    QUEUE.Enqueue(receipt);
                    // A stub stands in for a null callback, so the pairs still line up and the
                    // callback is never null.
                    CALLBACK_QUEUE.Enqueue(callback == null ? new StubPrinterCallback() : callback);
                    if (EXECUTOR_SERVICE == null) {
                        // Created only when none is running; it fires once at once, and each tick
                        // re-arms it, so a slow tick never overlaps the next on the shared connection.
                        EXECUTOR_SERVICE = new Timer(new TimerCallback(TimerCallback), null, 0, Timeout.Infinite);
                    }
                }
                System.Console.Out.WriteLine("Adding a new receipt...");
                retValue = 0;

            } catch(System.Exception e)
            {
                System.Console.Error.WriteLine(e);
                retValue = 1;
            }
          
            return retValue;
        }

        public void TimerCallback(object state)
        {
            try
            {

                // Only this tick takes receipts out, so the head stays the same until it does.
                if (QUEUE.Count > 0 && !IS_PRINTING && !mePOSPrinterController.isPrinterBusy())
                {
                    // Print if possible. The pair leaves the queues once printed, so a print that
                    // throws is reported below against its own receipt.
                    MePOSReceipt receipt;
                    MePOSPrinterCallback callback;
                    lock (QUEUE)
                    {
                        receipt = QUEUE.Peek();
                        callback = CALLBACK_QUEUE.Peek();
                    }
                    mePOSPrinterController.print(receipt, callback);
                    lock (QUEUE)
                    {
                        QUEUE.Dequeue();
                        CALLBACK_QUEUE.Dequeue();
                    }
                    System.Console.Out.WriteLine("Printer sent. Remaining receipts: " + QUEUE.Count);
                    numberOfRetries = 0;

                }
                else
                {
                    // Printing has been tried for some time. Notify app.
                    numberOfRetries++;
                    // After more than 30 failed ticks, the head receipt is dropped and reported.
                    if (numberOfRetries > MAX_NUM_RETRIES)
                    {
                        sendPrinterError();
                    }           
                }
        

            }
            catch (System.Exception e1) {
                System.Console.Error.WriteLine(e1);
                sendPrinterError();
            }
            
            lock (QUEUE) {
                if (QUEUE.Count > 0) {
                    System.Console.Out.WriteLine("Rescheduling printing of remaining receipts: " + QUEUE.Count);
                    // After the first tick the period becomes one-shot 2 s, so each tick re-arms the
                    // timer. Retries are therefore spaced 2 s apart, about 62 s before giving up.
                    EXECUTOR_SERVICE.Change(2000, Timeout.Infinite);

                } else {
                    // Clearing the field lets the next addToQueue start a new timer. The old timer is
                    // disposed, so it never fires again.
                    EXECUTOR_SERVICE.Dispose();
                    EXECUTOR_SERVICE = null;
                }
            }
        }

        /// <summary>
        /// Drops the head receipt and its callback, then reports the error to that callback.
        /// </summary>
        private void sendPrinterError()
        {
            numberOfRetries = 0;

            lock (QUEUE)
            {
                if (QUEUE.Count > 0)
                {

                    QUEUE.Dequeue();
                    this.mePOSPrinterController.notifyPrinterError(CALLBACK_QUEUE.Dequeue(), new MePOSException("Printer is not responding."));
                }
            }
        }

    }
}
