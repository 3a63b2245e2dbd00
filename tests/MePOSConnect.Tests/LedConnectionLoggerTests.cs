/*
 * Drives LED commands and connection setup against the shared Hub over Wi-Fi and USB, and checks
 * MePOSLogger. One hub serves every class in the "hub" collection, so each test first sets the LED
 * state it starts from. Writes reach the hub asynchronously, so the tests poll the hub's state
 * with WaitFor instead of reading it at once. One test uses RecordingConnection to look at the
 * written message itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using com.dorbeza.meposconnect;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.hub;
using Xunit;

[Collection("hub")]
public class LedConnectionLoggerTests
{
    private readonly HubFixture fixture;
    private readonly Hub hub;

    public LedConnectionLoggerTests(HubFixture fixture)
    {
        this.fixture = fixture;
        hub = fixture.Hub;
    }

    [Theory]
    [InlineData("wifi")]
    [InlineData("usb")]
    public void DiagnosticLedsChangeOneAtATime(string transport)
    {
        AbstractConnectionManager connection = transport == "wifi" ? fixture.Wifi() : fixture.Usb();
        try
        {
            // All bits start at 1, so any position the writes leave alone stays visibly unchanged.
            hub.DiagnosticLeds = 0xFFFFFFFF;
            MePOSLedController leds = new MePOSLedController(connection);

            Assert.Equal(0, leds.setDiagnosticLed(3, 2));
            // Each position owns two bits. Colour 2 at position 3 turns bits 6–7 into 10, making
            // the low byte 0xBF. Colour 1 at position 5 turns bits 10–11 into 01, making the next
            // byte 0xF7. Together that gives 0xFFFFF7BF.
            Assert.Equal(0, leds.setDiagnosticLed(5, 1));

            // Positions 3 and 5 take colours 2 and 1; the others keep theirs.
            HubFixture.WaitFor(() => hub.DiagnosticLeds == 0xFFFFF7BF);

            // Back-to-back writes all arrive: each of the 16 positions is set to colour 1.
            for (int position = 0; position < 16; position++)
            {
                leds.setDiagnosticLed(position, 1);
            }
            // Colour 1 is 01 in each two-bit field, so all 16 fields together read 0x55555555.
            HubFixture.WaitFor(() => hub.DiagnosticLeds == 0x55555555);
        }
        finally
        {
            connection.disconnect();
        }
    }

    [Fact]
    public void CosmeticColourCodesSetGreenRedBlueBits()
    {
        MePOSLedController leds = new MePOSLedController(fixture.Wifi());
        int[] expected = { 0, 2, 1, 3, 4, 6, 5, 7 };
        hub.CosmeticLeds = 0xFFFF;

        for (int colour = 0; colour < 8; colour++)
        {
            Assert.Equal(0, leds.setCosmeticLedCol(colour));
            // Colour codes are remapped before they land in bits 8 to 10, and 0xF8FF keeps every
            // other bit of the 0xFFFF start: code 1 sets 0x200 and code 2 sets 0x100.
            int bits = expected[colour] << 8;
            HubFixture.WaitFor(() => hub.CosmeticLeds == (0xF8FF | bits));
        }
    }

    [Fact]
    public void UnknownCosmeticColourWritesNoBit()
    {
        RecordingConnection connection = new RecordingConnection(MePOSConnectionType.WIFI);

        // An unknown code still returns 0 and writes exactly one message.
        Assert.Equal(0, new MePOSLedController(connection).setCosmeticLedCol(9));

        // Content: diagnostic colours and mask, cosmetic bits and mask; no mask names a LED.
        Assert.Equal(new byte[10], connection.Messages().Single().getMessageSpecificContent());
    }

    [Fact]
    public void UsbConnectsThroughTheRegistryAndDisconnects()
    {
        AbstractConnectionManager usb = fixture.Usb();
        Assert.Equal(Constants.Status.STATUS_CONNECTED_USB, usb.getConnectionStatus());
        Assert.Equal(MePOSConnectionType.USB, usb.getType());
        hub.CosmeticLeds = 0;

        usb.disconnect();

        Assert.Equal(Constants.Status.STATUS_NOT_CONNECTED, usb.getConnectionStatus());
        // After disconnect a write returns 1. The hub's cosmetic bits are still 0 after a short
        // wait, so nothing reached it.
        Assert.Equal(1, new MePOSLedController(usb).setCosmeticLedCol(7));
        Thread.Sleep(300);
        Assert.Equal(0, hub.CosmeticLeds);
    }

    [Fact]
    public void WifiKeepsTheHubAddress()
    {
        AbstractConnectionManager wifi = new MePOSConnectionFactory().getInstance(MePOSConnectionType.WIFI);
        Assert.Equal(1, wifi.getConnectionStatus());
        Assert.Equal(MePOSConnectionType.WIFI, wifi.getType());

        wifi.setConnectionIPAddress("10.0.0.7");

        Assert.Equal("10.0.0.7", wifi.getConnectionIPAddress());
    }

    [Fact]
    public void LoggerHandsSubscribersATimeStampedLineAndWritesFiles()
    {
        MePOSLogger logger = new MePOSLogger();
        List<string> lines = new List<string>();
        // log raises LogEvent with a time-stamped line, while write appends to the named file: the
        // temp file starts empty and the two writes join into one text.
        logger.LogEvent += (sender, e) => lines.Add(e.Log);
        string file = Path.GetTempFileName();

        logger.log("printer ready");
        logger.write(file, "first ");
        logger.write(file, "second");

        Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d : printer ready\r\n$", Assert.Single(lines));
        Assert.Equal("first second", File.ReadAllText(file));
        File.Delete(file);
    }
}
