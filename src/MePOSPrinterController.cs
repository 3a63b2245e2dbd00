/*
 * Turns receipts and raw strings into SwitchDataMessage packets and writes them to the unit's
 * printer channel over the shared connection manager. print and printRaw follow the same order:
 * reset the tag counter, send each data chunk with a rising tag through sendToPrinterBuffer, then
 * send an empty tag-0 message that ends the job. Busy state comes from the static
 * PrinterQueue.IS_PRINTING flag shared with the queue, plus a status query on links other than
 * USB. Callbacks are optional, and any exception a callback throws is logged and never passed on.
 */
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace com.dorbeza.meposconnect {

    public class MePOSPrinterController
    {

        /// <summary>
        /// Last tag handed out: 0 after a reset, then cycling 1 to 15 through
        /// getNextSequenceNumber.
        /// </summary>
        private byte tagNumber = 0;
        private AbstractConnectionManager mPort;

        private const int MAX_WIDTH_LOAD_IMG = 576;
        private const int MAX_HEIGHT_LOAD_IMG = 512;
        private const int PACKET_SIZE_TCP = 1024;

        /// <summary>
        /// sendToPrinterBuffer swaps in a new stream after each send, so this never holds more than
        /// one chunk.
        /// </summary>
        private System.IO.MemoryStream printBuffer = new System.IO.MemoryStream(5000);

        // A mePOS receipt printer controller
        public MePOSPrinterController(AbstractConnectionManager mPort) {
            this.mPort = mPort;
        }
     
        // Print a receipt
        public int print(MePOSReceipt receipt, MePOSPrinterCallback callback){

            // Set before composing so that isPrinterBusy and the queue's timer see the job as
            // running; the started callback fires even if composing then throws.
            PrinterQueue.IS_PRINTING = true;

            // Notify printer started
            notifyPrinterStarted(callback);

            try {
                // Compose the message to be sent with the formatted receipt
                ReceiptComposer composer = new ReceiptComposer();
                List<byte[]> messages = composer.compose(receipt);

                // Split the printedMessage in chunks of data if using TCP
                if (mPort.getType() == MePOSConnectionType.WIFI) {
                    // Example with the 1024 limit: chunks of 600, 300 and 200 bytes go out as two
                    // packets of 900 and 200.
                    messages = wrapContent(messages, PACKET_SIZE_TCP);
                }

                resetTagNumber();

                // Send all the chunks of data
                foreach (byte[] message in messages) {
                    sendToPrinterBuffer(message, MessageBuilder.CHANNEL_UART1_PRINTER);
                }

                // Wait until it's printed
                sendMessageFinished();
            } catch {
                // A job that fails here must not leave the printer reported busy.
                PrinterQueue.IS_PRINTING = false;
                throw;
            }
            // RunSynchronously finishes the task before print goes on, so the flag is cleared and
            // the completed callback has run before print returns 0.
            Task task = new Task(() =>
            {
                try
                {
                    System.Console.WriteLine("entering task to notify printer completed");
                    PrinterQueue.IS_PRINTING = false;
                    notifyPrinterCompleted(callback);
                }
                catch (System.Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                return;
            });
            task.RunSynchronously();

            return 0;
        }

        // Print RAW data
        public int printRaw(string rawData) {

            // Returns 2 without sending when busy; unlike print, it never sets IS_PRINTING itself.
            if (isPrinterBusy()) {
                return 2;
            }

            resetTagNumber();

            // Send all the chunks of data
            sendToPrinterBuffer(System.Text.Encoding.UTF8.GetBytes(rawData), MessageBuilder.CHANNEL_UART1_PRINTER);

            // Wait until it's printed
            sendMessageFinished();

            return 0;
        }

        /// <summary>
        /// Writes to a different channel with the next tag as it stands, with no busy check, no tag
        /// reset and no end-of-job message.
        /// </summary>
        public int sendRAW(string rawData)
        {
            sendToPrinterBuffer(Encoding.UTF8.GetBytes(rawData), MessageBuilder.CHANNEL_SPI_UART_A_DE9);
            return 0;
        }

        // Query the printer to check if it is busy
        public bool isPrinterBusy()
        {
            // USB links are reported idle unless this process is printing; only other link types
            // send the status query.
            if (PrinterQueue.IS_PRINTING) {
                return true;
            }

            if (mPort.getType() == MePOSConnectionType.USB) {
                return false;
            }

            byte[] requestPrinterStatus = new MessageBuilder(new SwitchDataMessage(new byte[] {})).
                    withDestinyChannel(MessageBuilder.CHANNEL_UART1_PRINTER).withDestinynode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT).
                    withType(MessageBuilder.GET_PORT_CONTROL_STATE_COMMAND).
                    withTagNumber(0).build();

            try {

                // Up to three queries are sent: OK means idle, TIMEOUT throws, and any other reply
                // tries again. Three such replies count as busy.
                for (int i=0; i<3; i++)
                {
                    MePOSMessageResponse response = mPort.writeAndResponse(requestPrinterStatus);
                    
                    Console.WriteLine("Printer busy? : " + response);

                    if (response == MePOSMessageResponse.PRINTER_STATUS_OK) {
                        return false;
                    }

                    if (response == MePOSMessageResponse.TIMEOUT)
                    {
                        if (mPort.getType() == MePOSConnectionType.USB)
                        {
                            throw new MePOSException("MePOS not connected");
                        }
                        else
                        {
                            throw new MePOSException("MePOS not found in IP: " + mPort.getConnectionIPAddress());
                        }
                    }
                }

                return true;

            } catch (Exception exp) {
                // Every failure, including the MePOSException thrown above, reaches the caller as
                // a plain Exception whose message is the original's ToString text.
                throw new Exception(exp.ToString());
            }

        }

        // Print the printer configuration page
        public void printConfigPage() {
            // Fixed two-byte command sent as one chunk, followed by the end-of-job message; there
            // is no busy check.
            sendToPrinterBuffer(new byte[] { 0x1F, 0x74 }, MessageBuilder.CHANNEL_UART1_PRINTER);
            sendMessageFinished();
        }

        /// <summary>
        /// A null callback is ignored; a throwing callback is logged to standard error so the
        /// caller's flow goes on.
        /// </summary>
        public void notifyPrinterError(MePOSPrinterCallback callback, MePOSException meposException)
        {

            if (callback == null) {
                return;
            }

            try {
                callback.onPrinterError(meposException);
            } catch (Exception exp) {
                Console.Error.WriteLine(exp);
            }
        }

        /// <summary>
        /// Any non-empty chunk is sent at once and the buffer is replaced.
        /// </summary>
        private void sendToPrinterBuffer(byte[] b, byte channel) {
            printBuffer.Write(b, 0, b.Length);
            // Position is past zero only when b had bytes, so an empty array sends nothing.
            if (printBuffer.Position > 0) {
                addTask(channel);
                printBuffer = new System.IO.MemoryStream(5000);
            }
        }

        private void addTask(byte channel) {
            // Each chunk gets the next tag, so within one job tags start at 1 and wrap back to 1
            // after 15.
            byte[] printMessage = new MessageBuilder(new SwitchDataMessage(copyBuffer(printBuffer)))
                .withDestinyChannel(channel).
                withDestinynode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT).
                withTagNumber(getNextSequenceNumber()). //use unique tags
                build();
            mPort.write(printMessage, true);
            printBuffer.Position = 0;
        }

        private byte[] copyBuffer(System.IO.MemoryStream buffer) {
            // Position marks how much was written; rewinding to 0 before Read copies exactly those
            // bytes.
            byte[] result = new byte[buffer.Position];
            buffer.Position = 0;
            buffer.Read(result, 0, result.Length);
            return result;
        }

        private byte getNextSequenceNumber() {
            tagNumber++;
            // Example: after tag 15 the increment gives 16, which resets to 1. Tag 0 comes only
            // from resetTagNumber, and it is the tag the end-of-job and status messages carry.
            if (tagNumber > 15) {
                tagNumber = 1;
            }
            return tagNumber;
        }

        private void resetTagNumber() {
            tagNumber = 0;
        }

        private void sendMessageFinished() {
            // An empty payload with tag 0 marks the end of the job; it is written with false where
            // data chunks use true.
            byte[] printMessage = new MessageBuilder(new SwitchDataMessage( new byte[] {}))
                    .withDestinyChannel(MessageBuilder.CHANNEL_UART1_PRINTER)
                    .withDestinynode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT).withTagNumber(0).build();
            System.Console.WriteLine("Message finished built: " + printMessage);
            mPort.write(printMessage, false);
            System.Console.WriteLine("message finished: sent to queue once");
        }

        private void notifyPrinterStarted(MePOSPrinterCallback callback)
        {
            if (callback == null) {
                return;
            }

            try {
                callback.onPrinterStarted(mPort.getType(), mPort.getConnectionIPAddress());
            } catch (Exception exp) {
                Console.Error.WriteLine(exp);
            }
        }

        private void notifyPrinterCompleted(MePOSPrinterCallback callback) {

            if (callback == null) {
                return;
            }

            try
            {
                callback.onPrinterCompleted(mPort.getType(), mPort.getConnectionIPAddress());
            }
            catch (Exception exp)
            {
                Console.Error.WriteLine(exp);
            }
        }

        /// <summary>
        /// Packs consecutive messages into packets no longer than maxPacketSize, keeping their
        /// order and never splitting a message; a single message longer than the limit makes
        /// Array.Copy throw.
        /// </summary>
        private List<byte[]> wrapContent(List<byte[]> messages, int maxPacketSize) {
            List<byte[]> wrapped = new List<byte[]>();
            byte[] wrapperBuffer = new byte[maxPacketSize];
            int offset = 0;

            foreach (byte[] message in messages) {
                if (message.Length + offset <= maxPacketSize) {
                    Array.Copy(message, 0, wrapperBuffer, offset, message.Length);
                    offset += message.Length;
                } else {
                    byte[] buffer = new byte[offset];
                    Array.Copy(wrapperBuffer, 0, buffer, 0, offset);
                    wrapped.Add(buffer);
                    wrapperBuffer = new byte[maxPacketSize];
                    Array.Copy(message, 0, wrapperBuffer, 0, message.Length);
                    offset = message.Length;
                }
            }

            // Flushes the last partly filled packet; an empty input list returns an empty list.
            if (offset > 0) {
                byte[] buffer = new byte[offset];
                Array.Copy(wrapperBuffer, 0, buffer, 0, offset);
                wrapped.Add(buffer);
            }

            return wrapped;
        }

    }

}
