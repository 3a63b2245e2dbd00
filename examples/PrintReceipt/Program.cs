// Prints one receipt with a line of each kind: mono PrintReceipt.exe wifi <address> | usb
using System;
using System.Drawing;
using com.dorbeza.meposconnect;
using com.dorbeza.meposconnect.connection;

/// <summary>
/// Implements the printer callback so that a fresh instance can be passed to print; each callback
/// writes one line to the console.
/// </summary>
public class PrintReceipt : MePOSPrinterCallback
{
    public static int Main(string[] args)
    {
        // Only two forms pass: "wifi" followed by an address, or "usb" alone. For example, {"usb",
        // "x"} fails both tests and exits with code 2.
        bool wifi = args.Length == 2 && args[0] == "wifi";
        if (!wifi && !(args.Length == 1 && args[0] == "usb"))
        {
            Console.Error.WriteLine("usage: PrintReceipt.exe wifi <address> | usb");
            return 2;
        }
        AbstractConnectionManager connection = new MePOSConnectionFactory()
            .getInstance(wifi ? MePOSConnectionType.WIFI : MePOSConnectionType.USB);
        // args[1] exists here because wifi is true only when there are exactly two arguments.
        if (wifi)
        {
            connection.setConnectionIPAddress(args[1]);
        }

        // The logo is a 48 by 24 white image with a black 24-pixel circle centred horizontally (x
        // 12 to 36). The Graphics object is disposed before the bitmap is used.
        Bitmap logo = new Bitmap(48, 24);
        using (Graphics graphics = Graphics.FromImage(logo))
        {
            graphics.Clear(Color.White);
            graphics.FillEllipse(Brushes.Black, 12, 0, 24, 24);
        }
        // Adds one line of each of the six kinds named in MePOSReceiptLineType.
        MePOSReceipt receipt = new MePOSReceipt();
        receipt.addLine(new MePOSReceiptImageLine(logo));
        receipt.addLine(new MePOSReceiptTextLine("Corner Shop", 1, 1, 1));
        receipt.addLine(new MePOSReceiptSingleCharLine('-'));
        receipt.addLine(new MePOSReceiptPriceLine("Tea", 0, "2.50", 1));
        receipt.addLine(new MePOSReceiptFeedLine(2));
        receipt.addLine(new MePOSReceiptBarcodeLine(1, "123456"));

        // The connection is disconnected after print returns, and Main returns 0 whatever the
        // callbacks reported.
        new MePOSPrinterController(connection).print(receipt, new PrintReceipt());
        connection.disconnect();
        return 0;
    }

    public void onPrinterStarted(MePOSConnectionType type, string ipAddress)
    {
        Console.WriteLine("Printer started: " + type + " " + ipAddress);
    }

    public void onPrinterCompleted(MePOSConnectionType type, string ipAddress)
    {
        Console.WriteLine("Printer completed: " + type + " " + ipAddress);
    }

    /// <summary>
    /// Errors are only written to standard output and do not change Main's exit code.
    /// </summary>
    public void onPrinterError(MePOSException exception)
    {
        Console.WriteLine("Printer error: " + exception.Message);
    }
}
