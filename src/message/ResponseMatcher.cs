/*
 * Decodes raw bytes from the hub and reduces them to a single MePOSMessageResponse.
 * processResponseFromMePOS splits the buffer into link-layer frames, parses each frame as a
 * GAFAMessage and maps its type to a response. It then picks one result. PRINTER_STATUS_OK wins if
 * any frame produced it; otherwise the first acknowledged response is returned, otherwise the
 * first response. The decoder settings match those MessageBuilder encodes with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.messages;
using com.dorbeza.meposconnect.byteLumpFramework;
namespace com.dorbeza.meposconnect.message
{
    public class ResponseMatcher
    {
        /// <summary>
        /// Index, within the message-specific content, of the byte that processPortControlState
        /// reads.
        /// </summary>
        private const int POS_IO_CONTROL_STATE = 6;

        private MePOSLogger mLogger;
        private LinkDecoder16 linkDecoder;

        public ResponseMatcher(MePOSLogger mLogger)
        {
            this.mLogger = mLogger;
            // Link Layer decode
            linkDecoder = new LinkDecoder16();
            linkDecoder.setCRCEnable(true);
            linkDecoder.setLengthSize(1);
        }

        /// <summary>
        /// Example: responses UNKNOWN then PRINT_ACKNOWLEDGED return PRINT_ACKNOWLEDGED, while
        /// UNKNOWN then PRINTER_STATUS_NOT_READY return UNKNOWN, the first one. An empty buffer
        /// returns UNKNOWN without decoding, and so does a buffer that decodes to no frames.
        /// </summary>
        public MePOSMessageResponse processResponseFromMePOS(byte[] buffer)
        {
            if (buffer.Length == 0)
                return MePOSMessageResponse.UNKNOWN;

            ByteLump b1 = new ByteLump(buffer);
            ByteLump[] lumps = linkDecoder.processByteLump(b1, 0);
            List<MePOSMessageResponse> responses = new List<MePOSMessageResponse>();

            foreach (var b in lumps)
            {
                Console.WriteLine(lumps);
                GAFAMessage message = new GAFAMessage(b.payload);
                byte msgType = message.getType();
                byte[] content = message.getMessageSpecificContent();
                // Unlisted message types still add UNKNOWN, so each frame contributes exactly one
                // response.
                switch (msgType)
                {
                    case MessageBuilder.GET_SET_REG_OR_IO_LEVEL:
                        responses.Add(processIOState(content));
                        break;

                    case MessageBuilder.NOTIFICATION_RAW_DATA:
                        responses.Add(processSwitchData(message));
                        break;

                    case MessageBuilder.GET_PORT_CONTROL_STATE_COMMAND:
                        responses.Add(processPortControlState(content));
                        break;

                    case MessageBuilder.GET_SYSTEM_INFO_COMMAND:
                        responses.Add(processSysInfo(content));
                        break;

                    default:
                        responses.Add(MePOSMessageResponse.UNKNOWN);
                        break;
                }
            }

            // Checked before acknowledgements, so a status reply wins even when an acknowledging
            // frame came earlier in the same buffer.
            if (containsPrinterStatusOk(responses))
            {
                return MePOSMessageResponse.PRINTER_STATUS_OK;
            }

            foreach (MePOSMessageResponse mer in responses)
            {
                if (isAcknowledged(mer))
                {
                    return mer;
                }
            }

            return responses.Count > 0 ? responses.First() : MePOSMessageResponse.UNKNOWN;
        }

        private bool containsPrinterStatusOk(List<MePOSMessageResponse> responses)
        {
            foreach (MePOSMessageResponse mer in responses)
            {
                if (mer == MePOSMessageResponse.PRINTER_STATUS_OK)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A command-type raw-data notification maps to ERROR_PRINTER_NOT_OK; any other raw-data
        /// notification maps to PRINT_ACKNOWLEDGED.
        /// </summary>
        private MePOSMessageResponse processSwitchData(GAFAMessage message)
        {
            if (message.isCommand())
                return MePOSMessageResponse.ERROR_PRINTER_NOT_OK;

            return MePOSMessageResponse.PRINT_ACKNOWLEDGED;
        }

        private MePOSMessageResponse processIOState(byte[] messageSpecific)
        {
            return MePOSMessageResponse.IO_CHANGE_OK;
        }

        /// <summary>
        /// The content must be exactly 18 bytes. The byte at index 6 selects the result, and any
        /// value other than the four listed gives UNKNOWN.
        /// </summary>
        private MePOSMessageResponse processPortControlState(byte[] messageSpecific)
        {
            if (messageSpecific.Length != 18)
            {
                return MePOSMessageResponse.UNKNOWN;
            }

            if (messageSpecific[POS_IO_CONTROL_STATE] == 0x04)
            {
                return MePOSMessageResponse.PRINTER_STATUS_OK;
            }
            else if (messageSpecific[POS_IO_CONTROL_STATE] == 0)
            {
                return MePOSMessageResponse.PRINTER_STATUS_NOT_READY;
            }
            else if (messageSpecific[POS_IO_CONTROL_STATE] == 0x7F)
            {
                return MePOSMessageResponse.CASH_DRAWER_STATE_1;
            }
            else if (messageSpecific[POS_IO_CONTROL_STATE] == 0x3F)
            {
                return MePOSMessageResponse.CASH_DRAWER_STATE_2;
            }
            return MePOSMessageResponse.UNKNOWN;
        }

        public MePOSMessageResponse processSysInfo(byte[] messageSpecific)
        {
            return MePOSMessageResponse.UNKNOWN;
        }

        /// <summary>
        /// PRINT_ACKNOWLEDGED, the hub's answer to printer data, counts as acknowledged, so
        /// write(buffer, true) sends each chunk once.
        /// </summary>
        public bool isAcknowledged(MePOSMessageResponse response)
        {
            return response == MePOSMessageResponse.IGNORE 
                || response == MePOSMessageResponse.WIFI_ACKNOWLEDGED
                || response == MePOSMessageResponse.PRINT_ACKNOWLEDGED
                || response == MePOSMessageResponse.IO_CHANGE_OK;
        }
    }
}
