// Stand-in for the POS hub device, so that the library's own code runs here unchanged. It is
// not the device: it keeps the state the library's messages change and answers them as
// ../shared/DESIGN.md ("The hub stand-in") sets out, over TCP (Wi-Fi) and over one end of a
// socat pty pair (USB), whose other end it registers as the hub's serial port.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using Microsoft.Win32;

namespace com.dorbeza.meposconnect.hub
{
    public class Hub : IDisposable
    {
        public const string ADDRESS = "127.0.0.1";
        public const int PORT = 8080;
        private const string USB_KEY = @"SYSTEM\CurrentControlSet\Enum\USB\VID_2C8E&PID_2404";

        public volatile bool PrinterReady = true;
        public readonly List<byte[]> Jobs = new List<byte[]>();
        public readonly MemoryStream De9Data = new MemoryStream();
        /// <summary>Diagnostic LED colour codes, 2 bits a position.</summary>
        public uint DiagnosticLeds;
        public ushort CosmeticLeds;
        public bool CommandMode;
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public string JobsFile;

        private readonly Dictionary<string, string> pending = new Dictionary<string, string>();
        private readonly MemoryStream job = new MemoryStream();
        private readonly object state = new object();
        private TcpListener listener;
        private Process socat;
        private FileStream usb;
        private string ptyDir;

        public Hub()
        {
            restoreDefaults();
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Parse(ADDRESS), PORT);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(acceptLoop) { IsBackground = true }.Start();
            Console.WriteLine("hub: Wi-Fi on " + ADDRESS + ":" + PORT);

            ptyDir = Path.Combine(Path.GetTempPath(), "mepos-hub-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(ptyDir);
            string client = Path.Combine(ptyDir, "client"), hub = Path.Combine(ptyDir, "hub");
            socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + client + " pty,raw,echo=0,link=" + hub) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(client) && File.Exists(hub)); i++)
            {
                Thread.Sleep(50);
            }
            usb = new FileStream(hub, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            new Thread(() => serve(usb)) { IsBackground = true }.Start();

            Registry.LocalMachine.DeleteSubKeyTree(USB_KEY, false);
            RegistryKey key = Registry.LocalMachine.CreateSubKey(USB_KEY + @"\HUB0\Device Parameters");
            key.SetValue("PortName", client);
            key.Flush();
            key.Close();
            Console.WriteLine("hub: USB on " + client);
        }

        public void Dispose()
        {
            if (listener != null) listener.Stop();
            if (socat != null && !socat.HasExited) socat.Kill();
            if (usb != null) usb.Dispose();
            if (ptyDir != null && Directory.Exists(ptyDir)) Directory.Delete(ptyDir, true);
        }

        private void acceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() =>
                {
                    using (client)
                    {
                        serve(client.GetStream());
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads the stream until it ends, taking each frame whole however many reads it spans.
        /// </summary>
        private void serve(Stream stream)
        {
            List<byte> received = new List<byte>();
            LinkDecoder16 decoder = new LinkDecoder16();
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++) received.Add(buffer[i]);
                    int start, end;
                    while ((start = received.IndexOf(LinkEncoder.FLAG)) >= 0
                        && (end = received.IndexOf(LinkEncoder.FLAG, start + 1)) > 0)
                    {
                        byte[] frame = received.GetRange(start, end - start + 1).ToArray();
                        ByteLump[] payloads = decoder.processByteLump(new ByteLump(frame), 0);
                        // A frame that does not decode leaves its end flag as the next start.
                        received.RemoveRange(0, payloads.Length > 0 ? end + 1 : end);
                        foreach (ByteLump payload in payloads)
                        {
                            byte[] reply = handle(new GAFAMessage(payload.payload));
                            if (reply != null)
                            {
                                stream.Write(reply, 0, reply.Length);
                                stream.Flush();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (stream == usb) Console.WriteLine("hub: USB side closed: " + e.Message);
            }
        }

        /// <summary>
        /// Acts on one message and gives the encoded reply, or null when none is due.
        /// </summary>
        private byte[] handle(GAFAMessage message)
        {
            lock (state)
            {
                byte channel = message.getDestChannel();
                byte[] content = message.getMessageSpecificContent();
                if (message.getType() == MessageBuilder.GET_PORT_CONTROL_STATE_COMMAND && channel == MessageBuilder.CHANNEL_UART1_PRINTER)
                {
                    byte[] status = new byte[18];
                    status[6] = (byte)(PrinterReady ? 0x04 : 0x00);
                    return reply(message, MessageBuilder.GET_PORT_CONTROL_STATE_COMMAND, status, false);
                }
                if (message.getType() == MessageBuilder.NOTIFICATION_RAW_DATA && channel == MessageBuilder.CHANNEL_UART1_PRINTER)
                {
                    if (!PrinterReady)
                    {
                        Console.WriteLine("hub: printer not ready, " + content.Length + " bytes refused");
                        return reply(message, MessageBuilder.NOTIFICATION_RAW_DATA, new byte[0], true);
                    }
                    if (content.Length == 0 && message.getTag() == 0)
                    {
                        endJob();
                        return null;
                    }
                    job.Write(content, 0, content.Length);
                    return reply(message, MessageBuilder.NOTIFICATION_RAW_DATA, new byte[0], false);
                }
                if (message.getType() == MessageBuilder.NOTIFICATION_RAW_DATA && channel == MessageBuilder.CHANNEL_SPI_UART_A_DE9)
                {
                    De9Data.Write(content, 0, content.Length);
                    Console.WriteLine("hub: DE9 data: " + Encoding.UTF8.GetString(content));
                    return reply(message, MessageBuilder.NOTIFICATION_RAW_DATA, new byte[0], false);
                }
                if (message.getType() == MessageBuilder.GET_SET_REG_OR_IO_LEVEL && channel == MessageBuilder.CHANNEL_IO_BUTTONS_LEDS)
                {
                    setLeds(content);
                    return null;
                }
                if (message.getType() == MessageBuilder.RESET_COMMAND && channel == MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS)
                {
                    if (content.Length > 4 && content[4] == 0x02) CommandMode = true;
                    if (content.Length > 4 && content[4] == 0x12) CommandMode = false;
                    Console.WriteLine("hub: network module in " + (CommandMode ? "command" : "normal") + " mode");
                    return null;
                }
                if (message.getType() == MessageBuilder.NOTIFICATION_RAW_DATA && channel == MessageBuilder.CHANNEL_USART0_WIFI && CommandMode)
                {
                    byte[] answer = Encoding.ASCII.GetBytes(runATCommands(Encoding.ASCII.GetString(content)));
                    return reply(message, MessageBuilder.NOTIFICATION_RAW_DATA, answer, false);
                }
                Console.WriteLine("hub: ignored type 0x" + message.getType().ToString("X2") + " to channel " + channel);
                return null;
            }
        }

        private byte[] reply(GAFAMessage request, byte type, byte[] content, bool command)
        {
            SwitchDataMessage message = new SwitchDataMessage(content);
            message.setType(type);
            message.setCommand(command);
            return new MessageBuilder(message)
                .withDestinynode(request.getSourceNode())
                .withSourceNode(request.getDestChannel() == MessageBuilder.CHANNEL_USART0_WIFI ? MessageBuilder.NODE_WIFI_MODULE : MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                .withSourceChannel(request.getDestChannel())
                .withTagNumber(request.getTag()).build();
        }

        private void endJob()
        {
            byte[] bytes = job.ToArray();
            job.SetLength(0);
            Jobs.Add(bytes);
            Console.WriteLine("hub: print job " + Jobs.Count + " ended, " + bytes.Length + " bytes");
            if (JobsFile != null)
            {
                using (FileStream file = new FileStream(JobsFile, FileMode.Append))
                {
                    file.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Changes only the LEDs the message's masks name (layout in SetIOStateMessage).
        /// </summary>
        private void setLeds(byte[] content)
        {
            uint colours = (uint)(content[0] << 24 | content[1] << 16 | content[2] << 8 | content[3]);
            int diagnosticMask = content[4] << 8 | content[5];
            int cosmetic = content[6] << 8 | content[7];
            int cosmeticMask = content[8] << 8 | content[9];
            for (int position = 0; position < 16; position++)
            {
                if ((diagnosticMask & (1 << position)) != 0)
                {
                    uint bits = 3u << (2 * position);
                    DiagnosticLeds = (DiagnosticLeds & ~bits) | (colours & bits);
                    Console.WriteLine("hub: diagnostic LED " + position + " colour " + ((colours & bits) >> (2 * position)));
                }
            }
            if (cosmeticMask != 0)
            {
                CosmeticLeds = (ushort)((CosmeticLeds & ~cosmeticMask) | (cosmetic & cosmeticMask));
                Console.WriteLine("hub: cosmetic LED bits 0x" + CosmeticLeds.ToString("X4"));
            }
        }

        /// <summary>
        /// Runs the module's AT lines and gives the answer: the echo of the command lines, then
        /// the value of the last query with no line end.
        /// </summary>
        private string runATCommands(string text)
        {
            StringBuilder echo = new StringBuilder();
            string value = "";
            foreach (string line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = line.IndexOf('=');
                if (!line.StartsWith("at+") || equals < 0)
                {
                    continue;
                }
                echo.Append(line).Append("\r\n");
                string name = line.Substring(3, equals - 3), setting = line.Substring(equals + 1);
                if (setting == "?")
                {
                    value = query(name);
                }
                else if (name == ATCommand.CMD_NET_COMMIT)
                {
                    foreach (KeyValuePair<string, string> applied in pending)
                    {
                        Settings[applied.Key] = applied.Value;
                        Console.WriteLine("hub: AT setting applied: " + applied.Key + "=" + applied.Value);
                    }
                    pending.Clear();
                }
                else if (name == ATCommand.CMD_RESTORE_DEFAULT)
                {
                    restoreDefaults();
                    Console.WriteLine("hub: network module settings restored to defaults");
                }
                else if (name == ATCommand.CMD_REBOOT || name == ATCommand.CMD_OUT_TRANS)
                {
                    CommandMode = false;
                    Console.WriteLine("hub: network module " + (name == ATCommand.CMD_REBOOT ? "rebooted" : "left command mode"));
                }
                else
                {
                    pending[name] = setting;
                }
            }
            return echo + value;
        }

        private string query(string name)
        {
            if (name != ATCommand.CMD_NET_WAN_IP)
            {
                string value;
                return Settings.TryGetValue(name, out value) ? value : "";
            }
            // A static address is the one net_ip set; under DHCP the module has this machine's.
            return Settings[ATCommand.CMD_DHCP_CLIENT] == "0" ? Settings[ATCommand.CMD_NET_IP] : ADDRESS;
        }

        private void restoreDefaults()
        {
            pending.Clear();
            Settings.Clear();
            Settings[ATCommand.CMD_NETMODE] = ATCommand.NETMODE_DEFAULT;
            Settings[ATCommand.CMD_WIFI_CONF] = "HUB-STANDIN,none,";
            Settings[ATCommand.CMD_DHCP_CLIENT] = "1";
            Settings[ATCommand.CMD_NET_IP] = "192.168.16.254,255.255.255.0,192.168.16.254";
            Settings[ATCommand.CMD_VER] = "V1.0.0 hub stand-in";
            Settings[ATCommand.CMD_MAC] = "02:00:00:00:00:01";
        }
    }
}
