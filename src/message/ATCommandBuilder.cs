/*
 * Builds the ATCommand sequences sent to the network module. The query methods each add one
 * command with the value ?, and the single-action methods add one command with a fixed value. The
 * three connect methods share one pattern. They set the network mode, then the link-specific and
 * IP settings, a fixed remote endpoint, timeout 0, server mode and the serial settings, and end
 * with net_commit. Every method returns a new ATCommand, so results never share state.
 */
using System;

namespace com.dorbeza.meposconnect.message
{
    class ATCommandBuilder
    {
        public ATCommand buildGetNetMode()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_NETMODE, "?");
            return cmd;
        }

        public ATCommand buildGetIPAddress()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_NET_WAN_IP, "?");
            return cmd;
        }

        public ATCommand buildGetMACAddress()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_MAC, "?");
            return cmd;
        }

        public ATCommand buildGetSSID()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_WIFI_CONF, "?");
            return cmd;
        }

        public ATCommand buildGetRouterFirmware()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_VER, "?");
            return cmd;
        }

        public ATCommand buildResetDefault()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_RESTORE_DEFAULT, 1);
            return cmd;
        }


        /// <summary>
        /// Passing exactly DHCP as ipAddr enables the DHCP client; the comparison is
        /// case-sensitive. Any other value turns the DHCP client off and sends ipAddr and netmask
        /// as a static address, so netmask is only used in that case.
        /// </summary>
        public ATCommand buildConnectEthernet(string ipAddr, string netmask)
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_NETMODE, ATCommand.NETMODE_ETHERNET_CLIENT);
            if (ATCommand.IP_AS_DHCP.Equals(ipAddr))
            {
                cmd.add(ATCommand.CMD_DHCP_CLIENT, 1);
            }
            else {
                cmd.add(ATCommand.CMD_DHCP_CLIENT, 0);
                cmd.add(ATCommand.CMD_NET_IP, buildNetIp(ipAddr, netmask));
            }
            // The remote IP, port and protocol are fixed here and are identical in all three
            // connect sequences.
            cmd.add(ATCommand.CMD_REMOTE_IP, "192.168.11.245").add(ATCommand.CMD_REMOTE_PORT, "8080").add(ATCommand.CMD_REMOTE_PROTOCOL, "tcp");
            cmd.add(ATCommand.CMD_TIMEOUT, 0);
            cmd.add(ATCommand.CMD_MODE, "server");
            cmd.add(ATCommand.CMD_UART, buildDefaultUartConf()).add(ATCommand.CMD_UART_PACK_LEN, 64).add(ATCommand.CMD_UART_PACK_TIMEOUT, 10);
            // net_commit follows every setting in each connect sequence. Any command inserted
            // later in a sequence should go before this line, or it would be sent after the
            // commit.
            cmd.add(ATCommand.CMD_NET_COMMIT, 1);
            return cmd;
        }

        /// <summary>
        /// Same sequence as buildConnectEthernet, but in Wi-Fi client mode, with the wifi_conf line
        /// for ssid, encryption and password placed before the IP settings.
        /// </summary>
        public ATCommand buildConnectWiFi(string ssid, string ipAddr, string netmask, string encryption, string password)
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_NETMODE, ATCommand.NETMODE_WIFI_CLIENT);
            cmd.add(ATCommand.CMD_WIFI_CONF, buildWifiCommandConfig(ssid, encryption, password));
            if (ATCommand.IP_AS_DHCP.Equals(ipAddr))
            {
                cmd.add(ATCommand.CMD_DHCP_CLIENT, 1);
            }
            else {
                cmd.add(ATCommand.CMD_DHCP_CLIENT, 0);
                cmd.add(ATCommand.CMD_NET_IP, buildNetIp(ipAddr, netmask));
            }
            cmd.add(ATCommand.CMD_REMOTE_IP, "192.168.11.245").add(ATCommand.CMD_REMOTE_PORT, "8080").add(ATCommand.CMD_REMOTE_PROTOCOL, "tcp");
            cmd.add(ATCommand.CMD_TIMEOUT, 0);
            cmd.add(ATCommand.CMD_MODE, "server");
            cmd.add(ATCommand.CMD_UART, buildDefaultUartConf()).add(ATCommand.CMD_UART_PACK_LEN, 64).add(ATCommand.CMD_UART_PACK_TIMEOUT, 10);
            cmd.add(ATCommand.CMD_NET_COMMIT, 1);
            return cmd;
        }

        /// <summary>
        /// Access point mode turns on the module's DHCP server. Its address pool, DHCP DNS, time
        /// setting, own address and DNS are fixed values; only the Wi-Fi settings come from the
        /// caller.
        /// </summary>
        public ATCommand buildConnectAccessPoint(string ssid, string encryption, string password)
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_NETMODE, ATCommand.NETMODE_AP);
            cmd.add(ATCommand.CMD_WIFI_CONF, buildWifiCommandConfig(ssid, encryption, password));
            cmd.add(ATCommand.CMD_DHCP_SERVER, 1);
            cmd.add(ATCommand.CMD_DHCPD_IP, "192.168.16.100,192.168.16.200,255.255.255.0,192.168.16.254").add(ATCommand.CMD_DHCPD_DNS, "192.168.16.254,8.8.8.8").add(ATCommand.CMD_DHCPD_TIME, "86400");
            cmd.add(ATCommand.CMD_NET_IP, "192.168.16.254,255.255.255.0,192.168.16.254");
            cmd.add(ATCommand.CMD_NET_DNS, "192.168.16.254,8.8.8.8");
            cmd.add(ATCommand.CMD_REMOTE_IP, "192.168.11.245").add(ATCommand.CMD_REMOTE_PORT, "8080").add(ATCommand.CMD_REMOTE_PROTOCOL, "tcp");
            cmd.add(ATCommand.CMD_TIMEOUT, 0);
            cmd.add(ATCommand.CMD_MODE, "server");
            cmd.add(ATCommand.CMD_UART, buildDefaultUartConf()).add(ATCommand.CMD_UART_PACK_LEN, 64).add(ATCommand.CMD_UART_PACK_TIMEOUT, 10);
            cmd.add(ATCommand.CMD_NET_COMMIT, 1);
            return cmd;
        }

        public ATCommand buildExitAT()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_OUT_TRANS, 0);
            return cmd;
        }

        public ATCommand buildRebootAT()
        {
            ATCommand cmd = new ATCommand();
            cmd.add(ATCommand.CMD_REBOOT, 1);
            return cmd;
        }

        /// <summary>
        /// Example: ssid shop, encryption WPA2 and password pass give shop,wpa2,pass. A null
        /// encryption throws on ToLowerInvariant.
        /// </summary>
        private string buildWifiCommandConfig(string ssid, string encryption, string password)
        {
            return ssid + "," + encryption.ToLowerInvariant() + "," + password;
        }

        /// <summary>
        /// Appends a fixed third field after the address and netmask, the same for every static
        /// configuration.
        /// </summary>
        private string buildNetIp(string ipAddr, string netMask)
        {
            return ipAddr + "," + netMask + ",192.168.11.1";
        }

        private string buildDefaultUartConf()
        {
            return "115200,8,n,1";
        }

    }
}
