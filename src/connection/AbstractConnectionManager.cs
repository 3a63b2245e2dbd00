/*
 * Talks to the device's network module over a transport that subclasses supply through open,
 * close, read and write hooks. On top of that transport it builds queries (assigned IP, MAC, SSID,
 * router firmware) and network configuration commands. A query checks for a connected USB instance
 * and switches the module to command mode. It then sends one encoded AT command and collects raw
 * replies until a frame of the expected type arrives or the timeout passes. Next it sends exit-AT,
 * switches back to normal mode, and only then decodes the captured reply through the shared link
 * decoder, taking a field from its last line. Configuration runs only on USB and reports each step
 * to a callback. The exchanges block the caller until they end.
 */
namespace com.dorbeza.meposconnect.connection
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using com.dorbeza.meposconnect.byteLumpFramework;
    using com.dorbeza.meposconnect.linklayer;
    using com.dorbeza.meposconnect.message;
    using com.dorbeza.meposconnect.messages;


    public abstract class AbstractConnectionManager : MePOSConnectionManager
    {
        protected MePOSConnectionType type;
        /// <summary>
        /// Starts as not initialised. The USB subclass sets it to connected-USB once its port
        /// opens, and checkUSBConnection requires exactly that value.
        /// </summary>
        protected int connectionState = Constants.Status.STATUS_NOT_INITIALISED;
        protected string MePOSIPAddress = "192.168.16.254";
        public const string IP_AS_DHCP = "DHCP";
        /// <summary>
        /// Used together with MePOSIPAddress when the WiFi subclass opens its TCP connection.
        /// </summary>
        protected int MePOSPort = 8080;
        protected MePOSLogger mLogger;
        /// <summary>
        /// Single decoder shared by every reply parser in this class; it turns a raw reply buffer
        /// into an array of lumps whose payloads are read as messages.
        /// </summary>
        private LinkDecoder16 linkDecoder;
        protected bool mWiFiRunning;
        protected ResponseMatcher responseMatcher;

        /// <summary>
        /// Number of attempts made by write and writeAndResponse before they stop.
        /// </summary>
        public const int NUM_OF_RETRIES_SENT_PACKAGES = 15;
        /// <summary>
        /// Milliseconds. It is the pause after a raw write before reading, and the read, write and
        /// connect timeout used by the subclasses.
        /// </summary>
        protected const int TIMEOUT = 200;

        protected AbstractConnectionManager()
        {
            mLogger = new MePOSLogger();
            responseMatcher = new ResponseMatcher(mLogger);
            linkDecoder = new LinkDecoder16();
        }

        /// <summary>
        /// Subclass contract: openConnection and closeConnection bracket each exchange, and the
        /// read hooks fill the caller's buffer and return the byte count.
        /// </summary>
        public abstract void disconnect();
        protected abstract void openConnection();
        protected abstract void closeConnection();
        protected abstract int writeToMePOS(byte[] input);
        protected abstract int readFromMePOS(byte[] output);
        protected abstract int readFromMePOSRaw(byte[] output);

        public int getConnectionStatus()
        {
            return connectionState;
        }

        public void setConnectionIPAddress(string ipAddress)
        {
            this.MePOSIPAddress = ipAddress;
        }

        public string getConnectionIPAddress()
        {
            return MePOSIPAddress;
        }

        /// <summary>
        /// Throws unless this is a connected USB instance. The net mode is read while the module is
        /// still in command mode. Only for mode "1" or "2" is the IP asked for; any other mode
        /// returns the preset default unchanged.
        /// </summary>
        public string MePOSGetAssignedIP()
        {
            checkUSBConnection();
            string IP = "192.168.16.254";

            this.resetWifiToCommandMode();

            string MODE = this.getCurrentNetMode();

            if (("1".Equals(MODE) || "2".Equals(MODE)))
            {
                ATCommand command = new ATCommandBuilder().buildGetIPAddress();
                byte[] packageBytes = this.encodeATCommand(command);
                ByteLump resultBL = new ByteLump(this.writeAndResponseRaw(packageBytes, MessageBuilder.NOTIFICATION_RAW_DATA));
                ByteLump[] resultGafaBLs = linkDecoder.processByteLump(resultBL, 0);
                if (resultGafaBLs.Length > 0)
                {
                    try
                    {
                        SwitchDataMessage resultGafa = new SwitchDataMessage(resultGafaBLs[0].payload);
                        String response = Encoding.UTF8.GetString(resultGafa.getMessageSpecificContent());
                        mLogger.log(response);
                        // Takes the first comma field of the reply's last line, so "...\r\nx,y"
                        // gives "x".
                        IP = this.parseATMessage(response).Split(',')[0];
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.ToString());
                        this.sendExitATCommand();
                        this.resetWifiToNormalMode();
                        this.shutdownAndAwait();
                        throw new MePOSException("IP was not assigned");
                    }
                }

            }

            // Also reached when no frame decodes, in which case the preset default is returned.
            this.sendExitATCommand();
            this.resetWifiToNormalMode();
            this.shutdownAndAwait();

            return IP;
        }

        /// <summary>
        /// Follows the same order as getSSID and getRouterFirmware: command mode, one AT query,
        /// exit-AT, normal mode, and only then decoding of the reply already captured. The MAC is
        /// the last comma field of the reply's last line, so "a,b,c" gives "c"; "UNKNOWN" stays if
        /// no frame decodes.
        /// </summary>
        public string getMACAddress()
        {
            checkUSBConnection();
            string MAC_ADDRESS = "UNKNOWN";

            this.resetWifiToCommandMode();
            ATCommand command = new ATCommandBuilder().buildGetMACAddress();
            byte[] packageBytes = this.encodeATCommand(command);
            byte[] response = this.writeAndResponseRaw(packageBytes, MessageBuilder.NOTIFICATION_RAW_DATA);
            this.sendExitATCommand();
            this.resetWifiToNormalMode();

            ByteLump resultBL = new ByteLump(response);
            ByteLump[] resultGafaBLs = linkDecoder.processByteLump(resultBL, 0);
            if (resultGafaBLs.Length > 0)
            {
                SwitchDataMessage resultGafa = new SwitchDataMessage(resultGafaBLs[0].payload);
                String responseStr = Encoding.UTF8.GetString(resultGafa.getMessageSpecificContent());
                mLogger.log(responseStr);
                string[] MAC_ADDRESSs = this.parseATMessage(responseStr).Split(',');
                MAC_ADDRESS = MAC_ADDRESSs[MAC_ADDRESSs.Length - 1];
            }

            this.shutdownAndAwait();

            return MAC_ADDRESS;
        }

        /// <summary>
        /// The SSID is the first comma field of the reply's last line; "UNKNOWN" stays if no frame
        /// decodes.
        /// </summary>
        public string getSSID()
        {
            checkUSBConnection();
            string SSID = "UNKNOWN";

            this.resetWifiToCommandMode();
            ATCommand command = new ATCommandBuilder().buildGetSSID();
            byte[] packageBytes = this.encodeATCommand(command);
            byte[] response = this.writeAndResponseRaw(packageBytes, MessageBuilder.NOTIFICATION_RAW_DATA);
            this.sendExitATCommand();
            this.resetWifiToNormalMode();

            ByteLump resultBL = new ByteLump(response);
            ByteLump[] resultGafaBLs = linkDecoder.processByteLump(resultBL, 0);
            if (resultGafaBLs.Length > 0)
            {
                SwitchDataMessage resultGafa = new SwitchDataMessage(resultGafaBLs[0].payload);
                String responseStr = Encoding.UTF8.GetString(resultGafa.getMessageSpecificContent());
                mLogger.log(responseStr);
                SSID = this.parseATMessage(responseStr).Split(',')[0];
            }

            this.shutdownAndAwait();

            return SSID;
        }

        /// <summary>
        /// Returns the reply's whole last line with no comma splitting, or "NOT AVAILABLE" when the
        /// reply is a single line.
        /// </summary>
        public string getRouterFirmware()
        {
            checkUSBConnection();
            string ROUTER_FIRMWARE = "UNKNOWN";

            this.resetWifiToCommandMode();
            ATCommand command = new ATCommandBuilder().buildGetRouterFirmware();
            byte[] packageBytes = this.encodeATCommand(command);
            byte[] response = this.writeAndResponseRaw(packageBytes, MessageBuilder.NOTIFICATION_RAW_DATA);
            this.sendExitATCommand();
            this.resetWifiToNormalMode();

            ByteLump resultBL = new ByteLump(response);
            ByteLump[] resultGafaBLs = linkDecoder.processByteLump(resultBL, 0);
            if (resultGafaBLs.Length > 0)
            {
                SwitchDataMessage resultGafa = new SwitchDataMessage(resultGafaBLs[0].payload);
                String responseStr = Encoding.UTF8.GetString(resultGafa.getMessageSpecificContent());
                mLogger.log(responseStr);
                ROUTER_FIRMWARE = this.parseATMessage(responseStr);
            }

            this.shutdownAndAwait();

            return ROUTER_FIRMWARE;
        }

        /// <summary>
        /// Overloads without a callback use a new GenericConfigurationCallBack that prints progress
        /// to the console. Every overload ends in executeMePOSConfig, so each returns false on a
        /// non-USB instance.
        /// </summary>
        public bool MePOSConnectDefault()
        {
            return MePOSConnectDefault(getGenericCallBack());
        }

        public bool MePOSConnectDefault(MePOSConfigurationCallback callback)
        {
            ATCommand command = new ATCommandBuilder().buildResetDefault();
            return executeMePOSConfig(callback, command);
        }

        public bool MePOSConnectEthernet(string ipAddress, string netmask, MePOSConfigurationCallback callback)
        {
            ATCommand command = new ATCommandBuilder().buildConnectEthernet(ipAddress, netmask);
            return executeMePOSConfig(callback, command);
        }

        /// <summary>
        /// DHCP form: it passes IP_AS_DHCP in place of an address and a null netmask to the command
        /// builder.
        /// </summary>
        public bool MePOSConnectEthernet(MePOSConfigurationCallback callback)
        {
            return MePOSConnectEthernet(IP_AS_DHCP, null, callback);
        }

        public bool MePOSConnectEthernet(string ipAddress, string netmask)
        {
            return MePOSConnectEthernet(ipAddress, netmask, getGenericCallBack());
        }

        public bool MePOSConnectEthernet()
        {
            return MePOSConnectEthernet(IP_AS_DHCP, null);
        }

        public bool MePOSConnectWiFi(string ssid, string ipAddress, string netmask, string encryption, string password)
        {
            return MePOSConnectWiFi(ssid, ipAddress, netmask, encryption, password, getGenericCallBack());
        }

        public bool MePOSConnectWiFi(string ssid, string ipAddress, string netmask, string encryption, string password, MePOSConfigurationCallback callback)
        {
            ATCommand command = new ATCommandBuilder().buildConnectWiFi(ssid, ipAddress, netmask, encryption, password);
            return executeMePOSConfig(callback, command);
        }

        public bool MePOSSetAccessPoint(string ssid, string encryption, string password, MePOSConfigurationCallback callback)
        {
            ATCommand command = new ATCommandBuilder().buildConnectAccessPoint(ssid, encryption, password);
            return executeMePOSConfig(callback, command);
        }

        public bool MePOSSetAccessPoint(string ssid, string encryption, string password)
        {
            return MePOSSetAccessPoint(ssid, encryption, password, getGenericCallBack());
        }

        /// <summary>
        /// Runs only when the exact runtime type is MePOSConnectionUsb; any other instance gets
        /// false with nothing sent, and connectionState is not checked here. Each step blocks: 500
        /// ms after command mode, 60 s of reading after the config command, 60 s plus 6 s for the
        /// reboot, then 30 s. A call therefore lasts at least about 156.5 s before
        /// onConfigurationCompleted runs and true is returned.
        /// </summary>
        private bool executeMePOSConfig(MePOSConfigurationCallback callback, ATCommand command)
        {
            if (!(this.GetType() == typeof(MePOSConnectionUsb)))
            {
                return false;
            }
            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_INIT_COMMAND_MODE, "Switching MePOS to Command mode");
            this.resetWifiToCommandMode();

            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_SENDING_CONFIG, "Sending Network configuration");
            // sendATCommand keeps reading for the whole 60 s whatever arrives, so this step never
            // ends early.
            this.sendATCommand(command, 60000);

            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_REBOOTING, "Rebooting Network module");
            this.sendRestartWifiService();

            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_INIT_NORMAL_MODE, "Switching MePOS to Normal mode");
            this.resetWifiToNormalMode();

            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_WAITING_COMPLETE, "Waiting MePOS to refresh changes");
            this.lockThread(30000);

            // RunSynchronously makes the completion callback finish before true is returned.
            new Task(() => callback.onConfigurationCompleted()).RunSynchronously();
            return true;
        }

        /// <summary>
        /// Asks for the net mode and returns the reply's last line, or "0" when no frame decodes.
        /// Its caller has already switched the module to command mode.
        /// </summary>
        private string getCurrentNetMode()
        {
            ATCommand command = new ATCommandBuilder().buildGetNetMode();
            byte[] packageBytes = this.encodeATCommand(command);
            ByteLump resultBL = new ByteLump(this.writeAndResponseRaw(packageBytes, MessageBuilder.NOTIFICATION_RAW_DATA));
            ByteLump[] resultGafaBLs = linkDecoder.processByteLump(resultBL, 0);
            if (resultGafaBLs.Length > 0)
            {
                SwitchDataMessage resultGafa = new SwitchDataMessage(resultGafaBLs[0].payload);
                String response = Encoding.UTF8.GetString(resultGafa.getMessageSpecificContent());
                mLogger.log(response);
                return this.parseATMessage(response);
            }

            return "0";
        }

        /// <summary>
        /// Parses two hex digits at each even index, so "0A1f" gives {0x0A, 0x1F}; either case is
        /// accepted. An odd length makes the final Substring throw.
        /// </summary>
        public byte[] hexStringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => (x % 2 == 0))
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        public MePOSConnectionType getType()
        {
            return type;
        }

        /// <summary>
        /// Sends a reset message to the brain unit's administrative channel through write, without
        /// waiting for an acknowledgement. It then blocks 500 ms before the caller's next command
        /// goes out.
        /// </summary>
        protected void resetWifiToCommandMode()
        {

            ResetMessage command = new ResetMessage(0x22);
            command.setByteValue(4, 2);
            command.setByteValue(5, 0);

            byte[] packageBytes = new MessageBuilder(command)
                    .withSourceChannel(0).withSourceNode(MessageBuilder.NODE_WIFI_MODULE)
                    .withDestinyChannel(MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS)
                    .withDestinynode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT).build();
            this.write(packageBytes);

            this.lockThread(500);
        }

        /// <summary>
        /// Builds the same frame as resetWifiToCommandMode except for the byte 4 value; unlike that
        /// method, no pause follows.
        /// </summary>
        protected void resetWifiToNormalMode()
        {

            ResetMessage command = new ResetMessage(0x22);
            command.setByteValue(4, 0x12);
            command.setByteValue(5, 0);

            byte[] packageBytes = new MessageBuilder(command)
                    .withSourceChannel(0).withSourceNode(MessageBuilder.NODE_WIFI_MODULE)
                    .withDestinyChannel(MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS)
                    .withDestinynode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT).build();
            this.write(packageBytes);
        }

        /// <summary>
        /// Sends the reboot AT command and keeps reading for 60 s, then waits a further 6 s.
        /// </summary>
        private void sendRestartWifiService()
        {
            ATCommand rebootAT = new ATCommandBuilder().buildRebootAT();
            this.sendATCommand(rebootAT, 60000);
            try
            {
                Task.Delay(6000).Wait();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Sends exit-AT and waits up to the default 30 s for a raw-data reply, which is discarded.
        /// </summary>
        private void sendExitATCommand()
        {
            ATCommand exitAT = new ATCommandBuilder().buildExitAT();
            this.writeAndResponseRaw(this.encodeATCommand(exitAT), MessageBuilder.NOTIFICATION_RAW_DATA);
        }

        /// <summary>
        /// Tries up to 15 times. Each attempt opens the connection, writes the whole buffer and
        /// closes it in finally. Without acknowledgement, the first attempt that does not throw
        /// ends the loop. With it, a 1024-byte reply is read and only an acknowledged result ends
        /// the loop; a not-OK printer, any other reply or an exception leads to a full resend. An
        /// ack on the third try therefore means three writes.
        /// </summary>
        public void write(byte[] buffer, bool resendForAcknowledged)
        {
            Task task = new Task(() =>
            {

                bool write = false;
                for (int i = 0; i < NUM_OF_RETRIES_SENT_PACKAGES; i++)
                {
                    try
                    {
                        this.openConnection();
                        this.writeToMePOS(buffer);

                        if (resendForAcknowledged)
                        {
                            byte[] response = new byte[1024];
                            this.readFromMePOS(response);
                            MePOSMessageResponse result = this.responseMatcher.processResponseFromMePOS(response);
                            if (this.responseMatcher.isAcknowledged(result))
                            {
                                write = true;
                                Console.WriteLine("Printer says: ACKNOWLEDGED");
                            }
                            else if (result == MePOSMessageResponse.ERROR_PRINTER_NOT_OK)
                            {
                                Console.WriteLine("Printer says: IS NOT OK!");
                            }
                            else
                            {
                                this.bytesToHex(response);
                            }
                        }
                        else
                        {
                            write = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Error on write: L 416 AbstractConnectionManager");
                        Console.Error.WriteLine(e);
                    }
                    finally
                    {
                        this.closeConnection();
                    }
                    if (write)
                    {
                        return;
                    }
                }
                // If finish all cycle with no acknowledge.
            });
            task.RunSynchronously();
        }

        public void write(byte[] buffer)
        {
            this.write(buffer, false);
        }

        /// <summary>
        /// Runs on a pool thread while the caller waits. Each attempt opens, writes, reads one
        /// 1024-byte reply and returns whatever the matcher makes of it, acknowledged or not; only
        /// exceptions cause a retry. After 15 failed attempts the result is TIMEOUT, and a task
        /// that faults gives UNKNOWN.
        /// </summary>
        public MePOSMessageResponse writeAndResponse(byte[] buffer)
        {
            var t = Task<MePOSMessageResponse>.Factory.StartNew(() =>
            {

                for (int i = 0; i < NUM_OF_RETRIES_SENT_PACKAGES; i++)
                {
                    try
                    {
                        this.openConnection();
                        this.writeToMePOS(buffer);

                        byte[] response = new byte[1024];
                        this.readFromMePOS(response);
                        MePOSMessageResponse result = this.responseMatcher.processResponseFromMePOS(response);

                        return result;
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        continue;
                    }
                    finally
                    {
                        this.closeConnection();
                    }
                }
                return MePOSMessageResponse.TIMEOUT;
            });

            try
            {
                t.Wait();
                return t.Result;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return MePOSMessageResponse.UNKNOWN;
            }
        }

        /// <summary>
        /// Opens once and writes the buffer, skipping the write when the buffer is empty (as for
        /// timer commands), then waits 200 ms. It then reads 1024-byte chunks until one decodes to
        /// a frame of type packageExpected and returns that chunk. Time counts from t1, taken
        /// before the write. With the 30000 ms default, reads go on until more than 30 s have
        /// passed, and then the last chunk read is returned even though it did not match.
        /// </summary>
        public byte[] writeAndResponseRaw(byte[] buffer, byte packageExpected, int defaultMaxTimeout)
        {
            var t = Task<byte[]>.Factory.StartNew(() =>
            {
                byte[] result = new byte[1024];
                long t1 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                Console.WriteLine("t1: " + t1);
                try
                {

                    bool retry = true;
                    this.openConnection();
                    if (buffer.Length > 0)
                    {
                        this.writeToMePOS(buffer);
                        Task.Delay(TIMEOUT).Wait();
                    }

                    while (retry)
                    {
                        byte[] response = new byte[1024];
                        try
                        {
                            this.readFromMePOSRaw(response);
                            if (matchIncomingWithType(response, packageExpected))
                            {
                                return response;
                            }
                            long t2 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                            Console.WriteLine("t2: " + t2);
                            long diff = t2 - t1;
                            Console.WriteLine("writeAndResponse raw time diff: " + diff);
                            if (diff > defaultMaxTimeout)
                            {
                                retry = false;
                                result = response;
                            }
                            else
                            {
                                Console.WriteLine("writeAndResponse: retrying because diff is less than timeout: " + TIMEOUT);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(e);
                            // A failed read counts against the same timeout.
                            retry = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - t1 <= defaultMaxTimeout;
                            continue;
                        }
                    }

                }
                catch (Exception e)
                {
                    // Open or write failures land here, and the zero-filled buffer created at the
                    // start is what gets returned.
                    Console.Error.WriteLine(e);
                }
                finally
                {
                    this.closeConnection();
                }
                return result;
            });

            // Null is returned only when waiting on the task throws.
            try
            {
                t.Wait();
                return t.Result;
            }
            catch (Exception e)
            {
                mLogger.log(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Uses a 30 000 ms timeout.
        /// </summary>
        public byte[] writeAndResponseRaw(byte[] buffer, byte packageExpected)
        {
            return writeAndResponseRaw(buffer, packageExpected, 30000);
        }

        protected void sendATCommand(ATCommand command)
        {
            // Uses a 25 s timeout.
            this.sendATCommand(command, 25000);
        }

        /// <summary>
        /// Writes the encoded command once (nothing for a timer command) and then keeps reading for
        /// the full timeoutInMilis. The loop ends only on timeout and ignores read and match
        /// results, so a timer command acts as a plain wait of that length. Only an error from open
        /// or write ends it early.
        /// </summary>
        protected void sendATCommand(ATCommand command, int timeoutInMilis)
        {
            byte[] buffer = this.encodeATCommand(command);

            Task t = new Task(() =>
            {
                long t1 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                try
                {

                    bool retry = true;
                    this.openConnection();
                    if (buffer.Length > 0)
                    {
                        this.writeToMePOS(buffer);
                        mLogger.log("sending data");
                    }

                    while (retry)
                    {
                        byte[] response = new byte[1024];
                        try
                        {
                            this.readFromMePOSRaw(response);
                            this.matchIncomingWithType(response, MessageBuilder.NOTIFICATION_RAW_DATA);
                        }
                        catch (Exception)
                        {
                            // WE DON'T CARE.!
                        }
                        long t2 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        long diff = t2 - t1;
                        if (diff > timeoutInMilis)
                        {
                            Console.WriteLine("difference: " + diff);
                            Console.WriteLine("timeout: " + timeoutInMilis);
                            retry = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    mLogger.log("EXCEPTION ON WRITE PACKAGE OR RESPONSE: " + e);
                }
                finally
                {
                    this.closeConnection();
                }
            });
            t.RunSynchronously();
        }

        /// <summary>
        /// Throws unless the exact runtime type is MePOSConnectionUsb and connectionState is
        /// connected-USB; the query methods call it before touching the module.
        /// </summary>
        public void checkUSBConnection()
        {
            if (!(this.GetType() == typeof(MePOSConnectionUsb)))
            {
                throw new MePOSException("Only supported on USB instance.");
            }
            else if (this.connectionState != Constants.Status.STATUS_CONNECTED_USB)
            {
                throw new MePOSException("USB is not connected");
            }
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff".
        /// </summary>
        private string bytesToHex(byte[] inByte)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in inByte)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Logs the length, then blocks the calling thread for timeInMilis ms; a failed wait is
        /// only printed.
        /// </summary>
        private void addSleepTimer(int timeInMilis)
        {

            Task t = new Task(() =>
            {
                mLogger.log(String.Format("Sending a timer for {0} miliseconds", timeInMilis));
                try
                {
                    Task.Delay(timeInMilis).Wait();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            });
            t.RunSynchronously();
        }

        /// <summary>
        /// Runs the progress callback to completion on the calling side before the step it
        /// announces starts.
        /// </summary>
        private void notifyCallbackProgressConfig(MePOSConfigurationCallback callback, int step, string message)
        {

            Task t = new Task(() =>
            {
                callback.onConfigurationProgress(step, message);
            });
            t.RunSynchronously();
        }

        /// <summary>
        /// Timer commands encode to an empty array, which the senders treat as nothing to write.
        /// Other commands become a switch-data payload sent from the WiFi-module node to the brain
        /// unit's USART0 WiFi channel, with tag 1.
        /// </summary>
        private byte[] encodeATCommand(ATCommand command)
        {
            if (command.isTimer())
            {
                return new byte[] { };
            }
            else
            {
                return new MessageBuilder(new SwitchDataMessage(command.byteBuild()))
                        .withSourceChannel(0)
                        .withSourceNode(MessageBuilder.NODE_WIFI_MODULE)
                        .withDestinyChannel(MessageBuilder.CHANNEL_USART0_WIFI)
                        .withDestinynode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                        .withTagNumber(0x01)
                        .withLogger(mLogger).build();
            }
        }

        /// <summary>
        /// Decodes the buffer through the shared link decoder and returns true at the first frame
        /// whose type equals packageTypeExpected, printing that frame's content. Null, empty or
        /// undecodable input gives false.
        /// </summary>
        private bool matchIncomingWithType(byte[] buffer, byte packageTypeExpected)
        {
            if (buffer == null || buffer.Length < 1)
            {
                return false;
            }

            ByteLump resultBL = new ByteLump(buffer);
            ByteLump[] resultGafaBLs = linkDecoder.processByteLump(resultBL, 0);
            if (resultGafaBLs.Length > 0)
            {
                foreach (ByteLump b in resultGafaBLs)
                {
                    GAFAMessage resultGafa = new GAFAMessage(b.payload);
                    if (resultGafa.getType() == packageTypeExpected)
                    {
                        String response = Encoding.UTF8.GetString(resultGafa.getMessageSpecificContent());
                        Console.Out.WriteLine("Buffer reads: " + response);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits on \n or \r\n and returns the last piece, so "AT\r\nOK,1" gives "OK,1". A single
        /// line gives "NOT AVAILABLE", and a trailing newline makes the result an empty string.
        /// </summary>
        private string parseATMessage(string message)
        {
            string[] resultSplitted = Regex.Split(message, "\\r?\\n");

            if (resultSplitted.Length > 1)
            {
                return resultSplitted[resultSplitted.Length - 1];
            }
            return "NOT AVAILABLE";
        }

        private bool shutdownAndAwait()
        {
            return false;
        }

        /// <summary>
        /// Returns a new console-printing callback on each call.
        /// </summary>
        private MePOSConfigurationCallback getGenericCallBack()
        {
            return new GenericConfigurationCallBack();
        }

        /// <summary>
        /// Blocks the calling thread for timeInMilis ms; a failed wait is only printed.
        /// </summary>
        private void lockThread(int timeInMilis)
        {
            try
            {
                Task.Delay(timeInMilis).Wait();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
    }

    /// <summary>
    /// Default callback for the overloads that take none; it only writes each step and the
    /// completion to the console.
    /// </summary>
    public class GenericConfigurationCallBack : MePOSConfigurationCallback
    {
        public void onConfigurationProgress(int step, string message)
        {
            Console.WriteLine("Executing step: " + step + " with message: " + message);
        }

        public void onConfigurationCompleted()
        {
            Console.WriteLine("Condiguration completed");
        }
    }
}
