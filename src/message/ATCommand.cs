/*
 * Accumulates one or more AT configuration commands as text for the network module. Each
 * constructor or add call appends a line of the form at+command=value followed by CR LF. add
 * returns the same instance, so calls can be chained. build returns the whole text and byteBuild
 * returns its ASCII bytes. asTimer only sets a flag, which isTimer reports back.
 */
using System;
using System.Text;

namespace com.dorbeza.meposconnect.message
{



    public class ATCommand
    {
        /// <summary>
        /// Holds every line added so far, in call order. Nothing removes lines, so an already built
        /// command can still be extended.
        /// </summary>
        private System.Text.StringBuilder sBuilder;
        private bool timerFlag;
        private const string LINE_END = "\r\n";
        public const string CMD_VER = "ver";
        public const string CMD_NETMODE = "netmode";
        public const string CMD_WIFI_CONF = "wifi_conf";
        public const string CMD_WIFI_CHANNEL = "channel";
        public const string CMD_COUNTRY_CODE = "countrycode";
        public const string CMD_DHCP_CLIENT = "dhcpc";
        public const string CMD_NET_IP = "net_ip";
        public const string CMD_NET_DNS = "net_dns";
        public const string CMD_DHCP_SERVER = "dhcpd";
        public const string CMD_DHCPD_IP = "dhcpd_ip";
        public const string CMD_DHCPD_DNS = "dhcpd_dns";
        public const string CMD_DHCPD_TIME = "dhcpd_time";
        public const string CMD_REMOTE_IP = "remoteip";
        public const string CMD_REMOTE_PORT = "remoteport";
        public const string CMD_REMOTE_PROTOCOL = "remotepro";
        public const string CMD_MAC = "Get_MAC";
        public const string CMD_WIFI_CONN_STATE = "wifi_constate";
        public const string CMD_TIMEOUT = "timeout";
        public const string CMD_MODE = "mode";
        public const string CMD_UART = "uart";
        public const string CMD_UART_PACK_LEN = "uartpacklen";
        public const string CMD_UART_PACK_TIMEOUT = "uartpacktimeout";
        public const string CMD_NET_WAN_IP = "net_wanip";
        public const string CMD_NET_COMMIT = "net_commit";
        public const string CMD_OUT_TRANS = "out_trans";
        public const string CMD_RECON = "reconn";
        public const string CMD_RESTORE_DEFAULT = "default";
        public const string CMD_REBOOT = "reboot";
        public const string CMD_SAVE = "save";
        public const string CMD_WIFI_SCAN = "wifi_scan";
        /// <summary>
        /// Values for CMD_NETMODE. ATCommandBuilder sends the Ethernet client, Wi-Fi client and AP
        /// modes.
        /// </summary>
        public const string NETMODE_DEFAULT = "0";
        public const string NETMODE_ETHERNET_CLIENT = "1";
        public const string NETMODE_WIFI_CLIENT = "2";
        public const string NETMODE_AP = "3";
        /// <summary>
        /// ATCommandBuilder compares IP arguments against this exact literal to choose DHCP over a
        /// static address.
        /// </summary>
        public const string IP_AS_DHCP = "DHCP";

        public ATCommand()
        {
            sBuilder = new StringBuilder();
        }

        public ATCommand(string command, string value)
            : this()
        {
            sBuilder.Append(buildCommand(command, value));
        }

        public ATCommand(string command, int value)
            : this()
        {
            sBuilder.Append(buildCommand(command, value.ToString()));
        }

        public ATCommand add(string command, string value)
        {
            sBuilder.Append(buildCommand(command, value));
            return this;
        }

        public ATCommand add(string command, int value)
        {
            return add(command, value.ToString());
        }

        /// <summary>
        /// Example: command netmode with value ? gives at+netmode=? followed by CR LF.
        /// </summary>
        private string buildCommand(string command, string value)
        {

            return string.Format("at+{0}={1}\r\n", command, value);
        }

        public string build()
        {
            return sBuilder.ToString();
        }

        /// <summary>
        /// Encoding.ASCII turns any non-ASCII character, such as one in an SSID or password, into a
        /// question mark.
        /// </summary>
        public byte[] byteBuild()
        {
            return GetBytes(build());
        }

        /// <summary>
        /// Returns this so the flag can be set inside a chain of add calls.
        /// </summary>
        public ATCommand asTimer()
        {
            timerFlag = true;
            return this;
        }

        public bool isTimer()
        {
            return timerFlag;
        }

        //---------------------------------
        // Converts a string in a byte array of ASCII text, as the module reads it
        //---------------------------------
        private byte[] GetBytes(string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }
    }
}
