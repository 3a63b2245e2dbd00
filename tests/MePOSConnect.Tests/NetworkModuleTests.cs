/*
 * Tests the network-module calls of a connection: AT command text from ATCommandBuilder, USB calls
 * answered from the shared Hub's Settings, and the refusals a Wi-Fi instance gives. Tests that
 * change the hub's net mode put it back in finally, because the same hub serves the other classes
 * in the "hub" collection.
 */
using System;
using System.Text;
using com.dorbeza.meposconnect;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.hub;
using com.dorbeza.meposconnect.message;
using Xunit;

[Collection("hub")]
public class NetworkModuleTests
{
    private readonly HubFixture fixture;
    private readonly Hub hub;

    public NetworkModuleTests(HubFixture fixture)
    {
        this.fixture = fixture;
        hub = fixture.Hub;
    }

    [Fact]
    public void WifiClientConfigurationTakesEffect()
    {
        AbstractConnectionManager usb = fixture.Usb();
        try
        {
            RecordingCallback callback = new RecordingCallback();

            Assert.True(usb.MePOSConnectWiFi("Shop", "DHCP", null, "WPA2PSK", "secret", callback));

            Assert.Equal(new[] { "step 1", "step 2", "step 3", "step 4", "step 5", "configured" }, callback.Notices);
            Assert.Equal("Shop", usb.getSSID());
            string address = usb.MePOSGetAssignedIP();
            Assert.Equal(Hub.ADDRESS, address);
            // A new Wi-Fi connection pointed at the reported address prints a config page. The hub
            // counting one more job shows that the address reaches it.
            AbstractConnectionManager wifi = new MePOSConnectionFactory().getInstance(MePOSConnectionType.WIFI);
            wifi.setConnectionIPAddress(address);
            int jobs = hub.Jobs.Count;
            new MePOSPrinterController(wifi).printConfigPage();
            HubFixture.WaitFor(() => hub.Jobs.Count == jobs + 1);
        }
        finally
        {
            usb.disconnect();
        }
    }

    [Fact]
    public void ReadsGiveTheModuleValuesAndLeaveCommandMode()
    {
        AbstractConnectionManager usb = fixture.Usb();
        try
        {
            Assert.Equal(hub.Settings[ATCommand.CMD_MAC], usb.getMACAddress());
            Assert.Equal(hub.Settings[ATCommand.CMD_VER], usb.getRouterFirmware());
            // CommandMode being false after both reads is what shows the reads return the module
            // to normal mode.
            Assert.False(hub.CommandMode);
        }
        finally
        {
            usb.disconnect();
        }
    }

    /// <summary>
    /// A USB connection whose raw read always throws, used to test the reply wait.
    /// </summary>
    private class FailingReads : RecordingConnection
    {
        public FailingReads() : base(MePOSConnectionType.USB) { }

        protected override int readFromMePOSRaw(byte[] output)
        {
            throw new System.IO.IOException("link dropped");
        }
    }

    [Fact]
    public void ReplyWaitEndsAtItsTimeoutWhenEveryReadFails()
    {
        // The wait runs on a task with timeout 500. If it kept retrying the failing reads forever,
        // the 10-second Wait would return false.
        System.Threading.Tasks.Task<byte[]> wait = System.Threading.Tasks.Task.Run(
            () => new FailingReads().writeAndResponseRaw(new byte[] { 1 }, 0x4E, 500));

        Assert.True(wait.Wait(10000));
    }

    [Fact]
    public void AssignedIPIsAskedOnlyInClientModes()
    {
        AbstractConnectionManager usb = fixture.Usb();
        try
        {
            // Client mode with DHCP off makes the call read the address setting.
            hub.Settings[ATCommand.CMD_NETMODE] = ATCommand.NETMODE_ETHERNET_CLIENT;
            hub.Settings[ATCommand.CMD_DHCP_CLIENT] = "0";
            hub.Settings[ATCommand.CMD_NET_IP] = "10.1.2.3,255.255.255.0,192.168.11.1";
            // The reply's last line is "10.1.2.3,255.255.255.0,192.168.11.1": its first field.
            Assert.Equal("10.1.2.3", usb.MePOSGetAssignedIP());

            hub.Settings[ATCommand.CMD_NETMODE] = ATCommand.NETMODE_AP;
            Assert.Equal("192.168.16.254", usb.MePOSGetAssignedIP());
        }
        finally
        {
            hub.Settings[ATCommand.CMD_NETMODE] = ATCommand.NETMODE_DEFAULT;
            usb.disconnect();
        }
    }

    [Fact]
    public void WifiInstanceRefusesModuleCalls()
    {
        AbstractConnectionManager wifi = fixture.Wifi();

        Assert.False(wifi.MePOSConnectDefault());
        Assert.False(wifi.MePOSConnectEthernet());
        Assert.False(wifi.MePOSConnectWiFi("Shop", "DHCP", null, "WPA2PSK", "secret"));
        Assert.False(wifi.MePOSSetAccessPoint("Shop", "WPA2PSK", "secret"));
        foreach (Func<string> read in new Func<string>[] { wifi.MePOSGetAssignedIP, wifi.getMACAddress, wifi.getSSID, wifi.getRouterFirmware })
        {
            Assert.Equal("Only supported on USB instance.", Assert.Throws<MePOSException>(() => read()).Message);
        }
    }

    [Fact]
    public void EthernetCommandsChooseDhcpOrStaticAddress()
    {
        string dhcp = new ATCommandBuilder().buildConnectEthernet("DHCP", null).build();
        string fixedAddress = new ATCommandBuilder().buildConnectEthernet("10.1.2.3", "255.255.255.0").build();

        // "DHCP" selects dhcpc=1 and sends no net_ip line. An address selects dhcpc=0 and a net_ip
        // line of address, mask and 192.168.11.1.
        Assert.StartsWith("at+netmode=1\r\nat+dhcpc=1\r\nat+remoteip=", dhcp);
        Assert.StartsWith("at+netmode=1\r\nat+dhcpc=0\r\nat+net_ip=10.1.2.3,255.255.255.0,192.168.11.1\r\nat+remoteip=", fixedAddress);
        Assert.EndsWith("at+net_commit=1\r\n", fixedAddress);
    }

    [Fact]
    public void AccessPointCommandsServeAddressesFromTheModule()
    {
        ATCommand command = new ATCommandBuilder().buildConnectAccessPoint("Shop", "WPA2PSK", "secret");

        Assert.StartsWith("at+netmode=3\r\nat+wifi_conf=Shop,wpa2psk,secret\r\nat+dhcpd=1\r\n", command.build());
        Assert.Contains("at+net_ip=192.168.16.254,255.255.255.0,192.168.16.254\r\n", command.build());
        // The module reads ASCII text.
        Assert.Equal(Encoding.ASCII.GetBytes(command.build()), command.byteBuild());
    }
}
