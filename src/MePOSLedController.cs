/*
 * Builds SetIOStateMessage packets that set LED bits on the unit's IO button and LED channel, and
 * writes them through the connection manager passed in. Each call makes a fresh message and runs
 * it through one LinkEncoder that the constructor sets up once. Only the first lump the encoder
 * returns is written. Neither method reads a reply, and both return 0 once the write is made.
 */
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;

namespace com.dorbeza.meposconnect {
    public class MePOSLedController {

        private AbstractConnectionManager mPort;
        /// <summary>
        /// Shared by both methods; CRC and a one-byte length size are set once in the constructor,
        /// so every packet from this class is framed the same way.
        /// </summary>
        private LinkEncoder linkEncoder;

        public MePOSLedController(AbstractConnectionManager mPort) {
            this.mPort = mPort;
            linkEncoder = new LinkEncoder();
            linkEncoder.setCRCEnable(true);
            linkEncoder.setLengthSize(1);
        }

        /// <summary>
        /// Writes without checking connection status and also sets the source node, unlike
        /// setCosmeticLedCol; position and color pass straight into the bit field with no range
        /// check here.
        /// </summary>
        public int setDiagnosticLed(int position, int color) {

            SetIOStateMessage message = new SetIOStateMessage();
            message.setDestChannel(MessageBuilder.CHANNEL_IO_BUTTONS_LEDS);
            message.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);
            message.setSourceNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);
            message.setTag(0);
            message.setDiagnosticLEDBitField(position, color);
            // processByteLump returns an array, but only element 0 is written.
            ByteLump[] payload = linkEncoder.processByteLump(message, 0);
            mPort.write(payload[0].payload, false);
            
            return 0;
        }

        public int setCosmeticLedCol(int colour) {

            // Returns 1 without building a message when disconnected; every other path returns 0.
            if(mPort.getConnectionStatus() == Constants.Status.STATUS_NOT_CONNECTED) {
                return 1; //no message sent
            }

            SetIOStateMessage message = new SetIOStateMessage();

            // Each case sets positions 8, 9 and 10 as one on/off triple: by the case labels, 9
            // alone is red, 8 alone is green and 10 alone is blue, and the other colours combine
            // them, e.g. 6 sets 8 and 10. A value outside 0 to 7 sets none of them and the message
            // is still sent.
            switch (colour) {
                case 0: //OFF
                    message.setCosmeticLEDBitField(8, 0);
                    message.setCosmeticLEDBitField(9, 0);
                    message.setCosmeticLEDBitField(10, 0);
                    break;
                case 1: //RED
                    message.setCosmeticLEDBitField(8, 0);
                    message.setCosmeticLEDBitField(9, 1);
                    message.setCosmeticLEDBitField(10, 0);
                    break;
                case 2: //GREEN
                    message.setCosmeticLEDBitField(8, 1);
                    message.setCosmeticLEDBitField(9, 0);
                    message.setCosmeticLEDBitField(10, 0);
                    break;
                case 3: //YELLOW
                    message.setCosmeticLEDBitField(8, 1);
                    message.setCosmeticLEDBitField(9, 1);
                    message.setCosmeticLEDBitField(10, 0);
                    break;
                case 4: //BLUE
                    message.setCosmeticLEDBitField(8, 0);
                    message.setCosmeticLEDBitField(9, 0);
                    message.setCosmeticLEDBitField(10, 1);
                    break;
                case 5: //MAGENTA
                    message.setCosmeticLEDBitField(8, 0);
                    message.setCosmeticLEDBitField(9, 1);
                    message.setCosmeticLEDBitField(10, 1);
                    break;
                case 6: //CYAN
                    message.setCosmeticLEDBitField(8, 1);
                    message.setCosmeticLEDBitField(9, 0);
                    message.setCosmeticLEDBitField(10, 1);
                    break;
                case 7: //WHITE
                    message.setCosmeticLEDBitField(8, 1);
                    message.setCosmeticLEDBitField(9, 1);
                    message.setCosmeticLEDBitField(10, 1);
                    break;
            }

            message.setDestChannel(MessageBuilder.CHANNEL_IO_BUTTONS_LEDS);
            message.setDestNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT);
            message.setTag(0);
            ByteLump[] payload = linkEncoder.processByteLump(message, 0);
            mPort.write(payload[0].payload, false);

            return 0;
        }

    }
}
