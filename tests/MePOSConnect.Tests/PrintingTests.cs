/*
 * Prints through MePOSPrinterController and PrinterQueue against the shared Hub, then checks the
 * jobs it records, the callback notices and busy handling. A printed job must equal the
 * concatenated messages ReceiptComposer gives for the same receipt, so composing and sending are
 * compared end to end. Tests that set the printer not ready restore it in finally, because later
 * tests on the same hub need it ready. Two tests use RecordingConnection to check how messages are
 * packed and tagged on the wire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.dorbeza.meposconnect;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.hub;
using Xunit;

[Collection("hub")]
public class PrintingTests
{
    private readonly HubFixture fixture;
    private readonly Hub hub;

    public PrintingTests(HubFixture fixture)
    {
        this.fixture = fixture;
        hub = fixture.Hub;
    }

    /// <summary>
    /// The title changes the receipt's bytes, so jobs from different receipts can be told apart.
    /// </summary>
    private static MePOSReceipt Receipt(string title)
    {
        MePOSReceipt receipt = new MePOSReceipt();
        receipt.addLine(new MePOSReceiptTextLine(title, 1, 1, 1));
        receipt.addLine(new MePOSReceiptPriceLine("Tea", 0, "2.50", 0));
        receipt.addLine(new MePOSReceiptBarcodeLine(1, "123456"));
        return receipt;
    }

    private static byte[] Composed(MePOSReceipt receipt)
    {
        return new ReceiptComposer().compose(receipt).SelectMany(b => b).ToArray();
    }

    /// <summary>
    /// Waits until the hub has a job past the given count, then requires exactly one new job, so a
    /// duplicate print fails the test.
    /// </summary>
    private byte[] NextJob(int jobsBefore)
    {
        HubFixture.WaitFor(() => hub.Jobs.Count > jobsBefore);
        Assert.Equal(jobsBefore + 1, hub.Jobs.Count);
        return hub.Jobs[jobsBefore];
    }

    private AbstractConnectionManager Connect(string transport)
    {
        return transport == "wifi" ? fixture.Wifi() : fixture.Usb();
    }

    [Theory]
    [InlineData("wifi")]
    [InlineData("usb")]
    public void ReceiptIsPrintedOnceInOrderWithCallbacks(string transport)
    {
        AbstractConnectionManager connection = Connect(transport);
        try
        {
            RecordingCallback callback = new RecordingCallback();
            MePOSReceipt receipt = Receipt("Receipt " + transport);
            receipt.setCutType(1);
            int jobs = hub.Jobs.Count;

            Assert.Equal(0, new MePOSPrinterController(connection).print(receipt, callback));

            byte[] job = NextJob(jobs);
            Assert.Equal(Composed(receipt), job);
            // Cut type 1 makes the job end with 0x1B 0x6D.
            Assert.Equal(new byte[] { 0x1B, 0x6D }, job.Skip(job.Length - 2).ToArray());
            string type = transport == "wifi" ? "WIFI" : "USB";
            Assert.Equal(new[] { "started " + type, "completed " + type }, callback.Notices);
        }
        finally
        {
            connection.disconnect();
        }
    }

    [Fact]
    public void QueuedReceiptsArePrintedInOrder()
    {
        PrinterQueue queue = new PrinterQueue(new MePOSPrinterController(fixture.Wifi()));
        RecordingCallback first = new RecordingCallback(), second = new RecordingCallback();
        int jobs = hub.Jobs.Count;

        // addToQueue returns 0 at once and printing runs in the background. The test therefore
        // waits for the second receipt's completed notice before checking both.
        Assert.Equal(0, queue.addToQueue(Receipt("first"), first));
        Assert.Equal(0, queue.addToQueue(Receipt("second"), second));

        HubFixture.WaitFor(() => second.Notices.Count == 2, 20);
        Assert.Equal(new[] { "started WIFI", "completed WIFI" }, first.Notices);
        Assert.Equal(new[] { "started WIFI", "completed WIFI" }, second.Notices);
        Assert.Equal(new[] { Composed(Receipt("first")), Composed(Receipt("second")) }, hub.Jobs.Skip(jobs));
    }

    [Fact]
    public void QueueReportsAReceiptThatFailsAndPrintsTheNext()
    {
        PrinterQueue queue = new PrinterQueue(new MePOSPrinterController(fixture.Wifi()));
        MePOSReceipt tooLong = new MePOSReceipt();
        // A line longer than a 1024-byte Wi-Fi packet cannot be packed, so its print throws.
        tooLong.addLine(new MePOSReceiptTextLine(new string('x', 1100), 0, 0, 0));
        RecordingCallback failed = new RecordingCallback(), next = new RecordingCallback();
        int jobs = hub.Jobs.Count;

        // The failing receipt gets "started" and then the error notice. The queue carries on, and
        // only the next receipt becomes a hub job.
        queue.addToQueue(tooLong, failed);
        queue.addToQueue(Receipt("next"), next);

        HubFixture.WaitFor(() => next.Notices.Count == 2, 20);
        Assert.Equal(new[] { "started WIFI", "error Printer is not responding." }, failed.Notices);
        Assert.Equal(new[] { "started WIFI", "completed WIFI" }, next.Notices);
        Assert.Equal(new[] { Composed(Receipt("next")) }, hub.Jobs.Skip(jobs));
    }

    [Fact]
    public void QueueDropsHeadReceiptWhenPrinterStaysBusy()
    {
        PrinterQueue queue = new PrinterQueue(new MePOSPrinterController(fixture.Wifi()));
        RecordingCallback callback = new RecordingCallback();
        int jobs = hub.Jobs.Count;
        hub.PrinterReady = false;
        try
        {
            DateTime start = DateTime.Now;
            queue.addToQueue(Receipt("never"), callback);

            // With the printer held not ready, the receipt never starts: the only notice is the
            // error, and no job is recorded.
            HubFixture.WaitFor(() => callback.Notices.Count > 0, 90);
            // Retries 2 s apart for about 62 s before the receipt is dropped.
            Assert.InRange((DateTime.Now - start).TotalSeconds, 55, 75);
            Assert.Equal(new[] { "error Printer is not responding." }, callback.Notices);
            Assert.Equal(jobs, hub.Jobs.Count);
        }
        finally
        {
            hub.PrinterReady = true;
        }
    }

    [Fact]
    public void PrintRawSendsTextThenEndMarker()
    {
        int jobs = hub.Jobs.Count;

        Assert.Equal(0, new MePOSPrinterController(fixture.Wifi()).printRaw("raw text\n"));

        // The end marker carries no bytes, so the job is the UTF-8 text alone.
        Assert.Equal(Encoding.UTF8.GetBytes("raw text\n"), NextJob(jobs));
    }

    [Fact]
    public void PrintRawReturns2WhenBusy()
    {
        hub.PrinterReady = false;
        try
        {
            Assert.Equal(2, new MePOSPrinterController(fixture.Wifi()).printRaw("raw text"));
        }
        finally
        {
            hub.PrinterReady = true;
        }
    }

    [Fact]
    public void SendRawReachesTheDe9Port()
    {
        long before = hub.De9Data.Length;

        Assert.Equal(0, new MePOSPrinterController(fixture.Wifi()).sendRAW("to DE9"));

        // De9Data keeps growing as data arrives, so only the bytes past its earlier length belong
        // to this send.
        Assert.Equal(Encoding.UTF8.GetBytes("to DE9"), hub.De9Data.ToArray().Skip((int)before).ToArray());
    }

    [Fact]
    public void PrinterIsBusyOnlyWhenTheHubSaysNotReady()
    {
        AbstractConnectionManager usb = fixture.Usb();
        try
        {
            // Over Wi-Fi the hub is asked on each call, so the answer follows PrinterReady as it
            // changes.
            Assert.False(new MePOSPrinterController(fixture.Wifi()).isPrinterBusy());
            hub.PrinterReady = false;
            Assert.True(new MePOSPrinterController(fixture.Wifi()).isPrinterBusy());
            // USB does not ask the hub: only the shared printing flag counts.
            Assert.False(new MePOSPrinterController(usb).isPrinterBusy());
        }
        finally
        {
            hub.PrinterReady = true;
            usb.disconnect();
        }
    }

    [Fact]
    public void BusyQueryWithNoHubThrows()
    {
        AbstractConnectionManager connection = new MePOSConnectionFactory().getInstance(MePOSConnectionType.WIFI);
        // No hub listens on this loopback address, so the busy query cannot connect, and the error
        // names the address.
        connection.setConnectionIPAddress("127.0.0.2");

        Exception error = Assert.ThrowsAny<Exception>(() => new MePOSPrinterController(connection).isPrinterBusy());

        Assert.Contains("MePOS not found in IP: 127.0.0.2", error.Message);
    }

    [Fact]
    public void ConfigPageCommandIsSent()
    {
        int jobs = hub.Jobs.Count;

        new MePOSPrinterController(fixture.Wifi()).printConfigPage();

        Assert.Equal(new byte[] { 0x1F, 0x74 }, NextJob(jobs));
    }

    [Fact]
    public void WifiPacketsHoldWholeMessagesUpTo1024Bytes()
    {
        MePOSReceipt receipt = new MePOSReceipt();
        for (int i = 0; i < 60; i++)
        {
            // Sixty price lines make well over 1024 bytes, which forces several Wi-Fi packets.
            receipt.addLine(new MePOSReceiptPriceLine("Item " + i, 1, "1.00", 0));
        }
        RecordingConnection connection = new RecordingConnection(MePOSConnectionType.WIFI);

        new MePOSPrinterController(connection).print(receipt, null);

        List<byte[]> packets = connection.Messages().Select(m => m.getMessageSpecificContent()).ToList();
        // The last message is the empty end marker; the others are data packets.
        Assert.Empty(packets.Last());
        packets.RemoveAt(packets.Count - 1);
        Assert.True(packets.Count > 1);
        Assert.All(packets, p => Assert.InRange(p.Length, 1, 1024));
        List<byte[]> messages = new ReceiptComposer().compose(receipt);
        HashSet<int> messageEnds = new HashSet<int>();
        int offset = 0;
        // messageEnds holds running totals of message lengths; for example, messages of 3, 50 and
        // 50 bytes give 3, 53 and 103. Each packet's running end must be one of these totals, so
        // no packet splits a message.
        foreach (byte[] message in messages) messageEnds.Add(offset += message.Length);
        offset = 0;
        Assert.All(packets, p => Assert.Contains(offset += p.Length, messageEnds));
        // Joined together, the packets must equal the composed bytes exactly, with nothing lost or
        // repeated.
        Assert.Equal(messages.SelectMany(m => m), packets.SelectMany(p => p));
    }

    [Fact]
    public void DataTagsCycleFrom1To15AndEndMarkerKeepsTag0()
    {
        MePOSReceipt receipt = new MePOSReceipt();
        for (int i = 0; i < 17; i++)
        {
            receipt.addLine(new MePOSReceiptTextLine("line " + i, 0, 0, 0));
        }
        // On USB each composed message here becomes its own data message, which is why there are
        // 20 data tags.
        RecordingConnection connection = new RecordingConnection(MePOSConnectionType.USB);

        new MePOSPrinterController(connection).print(receipt, null);

        // Header feed, 17 lines, footer feed and cut: 20 data messages, then the end marker.
        IEnumerable<int> expected = Enumerable.Range(1, 15).Concat(Enumerable.Range(1, 5)).Concat(new[] { 0 });
        // Tags run from 1 to 15, then wrap to 1 rather than 0 for the 16th to 20th messages. Tag 0
        // is kept for the end marker.
        Assert.Equal(expected, connection.Messages().Select(m => (int)m.getTag()));
        Assert.Empty(connection.Messages().Last().getMessageSpecificContent());
    }
}
