/*
 * Checks the byte messages that ReceiptComposer.compose returns for each kind of line, with no
 * connection involved. Each test composes a small receipt and compares whole messages or chosen
 * bytes. Element 0 of the result is the header feed, so a receipt's first line is at index 1.
 * ISO-8859-1 turns each char below 256 into the byte of the same value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using com.dorbeza.meposconnect;
using Xunit;

public class ComposerTests
{
    private static List<byte[]> Compose(params MePOSReceiptLine[] lines)
    {
        MePOSReceipt receipt = new MePOSReceipt();
        foreach (MePOSReceiptLine line in lines) receipt.addLine(line);
        return new ReceiptComposer().compose(receipt);
    }

    private static byte[] Bytes(string text)
    {
        return Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
    }

    [Fact]
    public void PriceLineIsPaddedTo44Columns()
    {
        byte[] line = Compose(new MePOSReceiptPriceLine("Tea", 0, "2.50", 0))[1];

        // "Tea" (3 columns) plus 37 spaces plus "2.50" (4 columns) fills 44 columns, and each text
        // run is wrapped in ESC R 8 and ESC R 0.
        Assert.Equal(Bytes("\x1bR\x08Tea\x1bR\x00" + new string(' ', 37) + "\x1bR\x08" + "2.50\x1bR\x00\n"), line);
    }

    [Fact]
    public void StyleFlagsAreSetBeforeAndCancelledAfterTheText()
    {
        byte[] line = Compose(new MePOSReceiptTextLine("Hi", 15, 0, 0))[1];

        // The literals are split with + because a C# \x escape takes up to four hex digits:
        // "\x1ba0" would be one char, and E and B are hex digits too. Style 15 sets four flags
        // before the text and clears them after it, in the same order.
        string expected = "\x1b" + "a0" + "\x1b" + "E\x01\x1bI\x01\x1b-\x01\x1d" + "B\x01" + "\x13"
            + "\x1bR\x08Hi\x1bR\x00" + "\x1b" + "E\x00\x1bI\x00\x1b-\x00\x1d" + "B\x00\n";
        Assert.Equal(Bytes(expected), line);
    }

    [Fact]
    public void BarcodeCommandsComeInOrder()
    {
        List<byte[]> messages = Compose(new MePOSReceiptBarcodeLine(1, "123"));

        // After the header feed come alignment, text position, height and symbology commands, then
        // the data and a terminating zero byte.
        Assert.Equal(new[]
        {
            new byte[] { 0x1B, 0x61, 49 }, new byte[] { 0x1D, 0x48, 2 }, new byte[] { 0x1D, 0x68, 54 },
            new byte[] { 0x1D, 0x6B, 0x04 }, Bytes("123"), new byte[] { 0 }
        }, messages.Skip(1).Take(6));
    }

    [Fact]
    public void FeedsAndCutFrameTheReceipt()
    {
        MePOSReceipt receipt = new MePOSReceipt();
        receipt.setHeaderFeed(3);
        receipt.addLine(new MePOSReceiptFeedLine(2));
        receipt.addLine(new MePOSReceiptFeedLine(0));

        Assert.Equal(new[] { new byte[] { 0x14, 3 }, new byte[] { 0x14, 2 }, new byte[] { 0x14, 12 }, new byte[] { 0x1B, 0x69 } },
            new ReceiptComposer().compose(receipt));
        receipt.setCutType(1);
        Assert.Equal(new byte[] { 0x1B, 0x6D }, new ReceiptComposer().compose(receipt).Last());
    }

    [Fact]
    public void ImageBandHoldsThreeBytesAColumn()
    {
        // 288 x 12 is scaled to 288 x 24: one band. Left half black, right half transparent;
        // scaling softens the top and bottom rows, so the middle byte of a column is checked.
        Bitmap image = new Bitmap(288, 12);
        using (Graphics graphics = Graphics.FromImage(image))
        {
            graphics.FillRectangle(Brushes.Black, 0, 0, 144, 12);
        }

        List<byte[]> messages = Compose(new MePOSReceiptImageLine(image));

        Assert.Equal(4, messages.Count);
        byte[] band = messages[1];
        Assert.Equal(870, band.Length);
        // The width 288 is sent as 32 + 1 * 256 in the last two header bytes. The band is 5 header
        // bytes, 3 bytes for each of the 288 columns and a newline: 5 + 864 + 1 = 870.
        Assert.Equal(new byte[] { 0x1B, 0x2A, 0x20, 32, 1 }, band.Take(5).ToArray());
        Assert.Equal(0xFF, band[5 + 3 * 10 + 1]);
        Assert.Equal(new byte[] { 0, 0, 0 }, band.Skip(5 + 3 * 280).Take(3).ToArray());
        Assert.Equal(0x0A, band.Last());
    }
}
