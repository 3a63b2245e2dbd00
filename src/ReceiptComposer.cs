/*
 * Turns a MePOSReceipt into an ordered list of printer byte chunks. compose resets the shared
 * byteArray field and adds a header feed. It then passes each receipt line, by its lineType, to a
 * composer that appends one or more chunks, and ends with a footer feed and a knife cut. Text is
 * built as strings that mix command bytes and text, then converted to ISO-8859-1 bytes. Images are
 * scaled to 288 dots wide, thresholded to black and white and packed into 24-row bit-image bands.
 * Because every chunk lands in one instance field, an instance composes one receipt at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Drawing;
using log4net;

namespace com.dorbeza.meposconnect
{
    class ReceiptComposer
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Output of the current compose call. Every private composer appends to it, so it is only
        /// meaningful after compose has reset it.
        /// </summary>
        private List<byte[]> byteArray;

        private static byte ESC_CHAR = 0x1B;

        private static byte[] LINE_FEED = { 0x0A };
        /// <summary>
        /// First byte of the two-byte feed command whose second byte is a line count. Header,
        /// footer and FEED lines use it.
        /// </summary>
        private const byte MULTI_LINE_FEED = 0x14;

        private static byte[] SELECT_BIT_IMAGE_MODE_LOW = { 0x1B, 0x2A, 0x20 };
        private static byte[] SELECT_BIT_IMAGE_MODE_HIGH = { 0x1B, 0x2A, 0x21 };

        private static byte[] SET_LINE_SPACE_24 = { ESC_CHAR, 0x33, 0x18 };
        private static byte[] SET_LINE_SPACE_30 = { ESC_CHAR, 0x33, 0x1E };
        private static byte[] SET_CODE_PAGE_1252 = { 0x1B, 0x52, 0x08 };
        private static byte[] SET_CODE_PAGE_DEFAULT = { 0x1B, 0x52, 0x00 };

        private static byte[] SET_SIZE_NORMAL = { 0x13 };
        private static byte[] SET_SIZE_WIDE = { 0x12 };
        private static byte[] SET_BOLD = { 0x1B, 0x45, 0x01 };
        private static byte[] CANCEL_BOLD = { 0x1B, 0x45, 0x00 };
        private static byte[] SET_ITALIC = { 0x1B, 0x49, 0x01 };
        private static byte[] CANCEL_ITALIC = { 0x1B, 0x49, 0x00 };
        private static byte[] SET_UNDERLINED = { 0x1B, 0x2D, 0x01 };
        private static byte[] CANCEL_UNDERLINED = { 0x1B, 0x2D, 0x00 };
        private static byte[] SET_INVERSE = { 0x1D, 0x42, 0x01 };
        private static byte[] CANCEL_INVERSE = { 0x1D, 0x42, 0x00 };
        private static byte[] REAL_TIME_COMMANDS_DISABLED = { 0x1F, 0x7A, 0x01 };
        private static byte[] REAL_TIME_COMMANDS_ENABLED = { 0x1F, 0x7A, 0x00 };
        private static byte[] PERFORM_PARTIAL_KNIFE_CUT = { 0x1B, 0x6D };
        private static byte[] PERFORM_FULL_KNIFE_CUT = { 0x1B, 0x69 };
        private static byte[] JUSTIFY_LEFT = { 0x1B, 0x61, 48 };
        private static byte[] JUSTIFY_CENTER = { 0x1B, 0x61, 49 };
        private static byte[] JUSTIFY_RIGHT = { 0x1B, 0x61, 50 };

        /// <summary>
        /// Character columns per receipt line. Price lines pad up to it, and single-character lines
        /// repeat their character this many times.
        /// </summary>
        private const int RECEIPT_COLS = 44;
        private const char GS = (char)0x1D;

        private const int CUT_TYPE_FULL = 0;
        private const int CUT_TYPE_PARTIAL = 1;

        /// <summary>
        /// Style values are bit flags and can be combined; for example 5 means bold plus
        /// underlined.
        /// </summary>
        private const int TEXT_STYLE_NONE = 0;
        private const int TEXT_STYLE_BOLD = 1;
        private const int TEXT_STYLE_ITALIC = 1 << 1;
        private const int TEXT_STYLE_UNDERLINED = 1 << 2;
        private const int TEXT_STYLE_INVERSE = 1 << 3;

        private const int TEXT_SIZE_NORMAL = 0;
        private const int TEXT_SIZE_WIDE = 1;

        private const int TEXT_POSITION_LEFT = 0;
        private const int TEXT_POSITION_CENTER = 1;
        private const int TEXT_POSITION_RIGHT = 2;

        private const int BARCODE_TYPE_UPCA = 0;
        private const int BARCODE_TYPE_CODE39 = 1;
        private const int BARCODE_TYPE_PDF417 = 2;

        /// <summary>
        /// Multiplier that turns a barcode line's height into the byte sent in the barcode height
        /// command.
        /// </summary>
        private const int HEIGHT_RATIO = 154;

        /// <summary>
        /// Chunks come back in print order: header feed, the chunks for each line, footer feed,
        /// then cut. Line types missing from the switch add nothing. Each cast expects the line
        /// object to be the subclass that matches its lineType.
        /// </summary>
        public List<byte[]> compose(MePOSReceipt receipt)
        {
            byteArray = new List<byte[]>();

            byteArray.Add(addHeader(receipt.getHeaderFeed()));
            foreach (MePOSReceiptLine line in receipt.getLines())
            {
                switch (line.lineType)
                {
                    case MePOSReceiptLineType.PRICE:
                        composePriceLine((MePOSReceiptPriceLine)line);
                        break;
                    case MePOSReceiptLineType.TEXT:
                        composeTextLine((MePOSReceiptTextLine)line);
                        break;
                    case MePOSReceiptLineType.IMAGE:
                        composePic((MePOSReceiptImageLine)line);
                         break;

                    case MePOSReceiptLineType.SINGLE_CHAR:
                        printSingleCharLine((MePOSReceiptSingleCharLine)line);
                        break;

                    case MePOSReceiptLineType.BARCODE:
                        printBarcode((MePOSReceiptBarcodeLine)line);
                        break;

                    case MePOSReceiptLineType.FEED:
                        printLines((MePOSReceiptFeedLine)line);
                        break;
                }
            }

            // Header and footer counts are cast to byte, so only their low 8 bits reach the
            // printer.
            byte[] printerLineFeed = { MULTI_LINE_FEED, (byte)receipt.getFooterFeed() };
            byteArray.Add(printerLineFeed);

            // Any cut type other than CUT_TYPE_FULL (0) gets a partial cut.
            if (receipt.getCutType() == CUT_TYPE_FULL)
            {
                byteArray.Add(PERFORM_FULL_KNIFE_CUT);
            }
            else
            {
                byteArray.Add(PERFORM_PARTIAL_KNIFE_CUT);
            }

            return byteArray;
        }

        /// <summary>
        /// Puts leftText at the left edge and rightText at the right edge of a 44-column line. Each
        /// side is wrapped in its own style set and cancel sequences.
        /// </summary>
        private void composePriceLine(MePOSReceiptPriceLine line)
        {
            string lineComposed = "";
            if (line.leftText.Length > 0)
            {
                lineComposed += addTextFlags(line.leftStyle);
                lineComposed += addText(line.leftText);
                lineComposed += cancelTextFlags(line.leftStyle);
            }
            // Padding counts only the visible text, since command sequences take no column. Left
            // 'Tea' (3) and right '2.50' (4) give 37 spaces. If the two texts together exceed 44
            // columns, spacesLen is negative, no spaces are added and the texts touch.
            int spacesLen = RECEIPT_COLS - line.leftText.Length - line.rightText.Length;
            for (var i = 0; i < spacesLen; ++i)
            {
                lineComposed += " ";
            }

            if (line.rightText.Length > 0)
            {
                lineComposed += addTextFlags(line.rightStyle);
                lineComposed += addText(line.rightText);
                lineComposed += cancelTextFlags(line.rightStyle);
            }

            lineComposed += "\n";
            // A failed conversion is logged and only this line is dropped; the rest of the receipt
            // is still composed.
            try
            {
                byteArray.Add(iso8859Bytes(lineComposed));
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Emits justification, style, size, text and style cancel, in that order. An empty text
        /// yields just a line feed, which still advances the paper.
        /// </summary>
        private void composeTextLine(MePOSReceiptTextLine line)
        {
            string printLine = "";

            if (line.text.Length > 0)
            {
                printLine += addJustification(line.position);
                printLine += addTextFlags(line.style);
                printLine += addTextSize(line.size);
                printLine += addText(line.text);
                // Only the style flags are cancelled afterwards. No justification or size reset is
                // sent after the text.
                printLine += cancelTextFlags(line.style);
            }

            printLine += "\n";
            try
            {
                byteArray.Add(iso8859Bytes(printLine));
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        //-----------------------------------------------
        //	Prints the specified Image object after 
        //	resizing it to the printer width and applying
        //	a black filter on the image.
        //-----------------------------------------------
        private void composePic(MePOSReceiptImageLine line)
        {
            if (line.image == null)
                return;

            Bitmap imageToPrint = line.image;
            int width = imageToPrint.Width;
            int height = imageToPrint.Height;

            // Example: a 576x200 image gives widthRatio 2, so newHeight is (200 / 2) * 2 = 200 and
            // the bitmap is scaled to 288x200.
            float widthRatio = width / 288f;
            //get the preferred printer width size as 288
            int newWidth = 288;
            //calculate the high proportional to printer width size based on uesr input image
            int newHeight = ((int)(height / (widthRatio)))*2;
            //finally get the resized image based on printer devices dpi and user input image
            Bitmap preferredBitmap = new Bitmap(imageToPrint, new Size(newWidth, newHeight));

            // The pixels are copied out before the scaled bitmap is disposed. The caller's
            // line.image is not disposed here.
            int[][] pixels = getPixelsSlow(preferredBitmap);
            preferredBitmap.Dispose();

            printImage(pixels);
        }

        private void printImageBuffer()
        {
            byte[] printRasterBit = { 0x1D, 0x48, 0x00 };
            byteArray.Add(printRasterBit);
        }

        private void printSingleCharLine(MePOSReceiptSingleCharLine line)
        {
            string lineStr = "";
            // A zero character means no separator line is added.
            if (line.chr == 0)
                return;

            for (int i = 0; i < RECEIPT_COLS; ++i)
                lineStr += line.chr.ToString();

            lineStr += "\n";

            try
            {
                byteArray.Add(iso8859Bytes(lineStr));
            }
            catch (Exception e)
            {
                log.Error("ReceiptComposer", e);
            }
        }

        /// <summary>
        /// Sends centre justification, the hri setting, the height and the type selector as
        /// separate chunks, then the data followed by a single zero byte. Empty data adds nothing.
        /// </summary>
        private void printBarcode(MePOSReceiptBarcodeLine line)
        {
            if (line.data.Equals(""))
                return;

            byteArray.Add(JUSTIFY_CENTER);

            // line.hri is sent unchanged as the command's third byte.
            byte[] hri = { 0x1D, 0x48, (byte)line.hri };
            byteArray.Add(hri);

            byte[] barcodeHeight = { 0x1D, 0x68, calculateHeightData(line.height) };
            byteArray.Add(barcodeHeight);

            byte[] barcodeTypeA = { 0x1D, 0x6B, 0x00 };
            byte[] barcodeTypeB = { 0x1D, 0x6B, 0x04 };
            byte[] barcodeTypeC = { 0x1D, 0x6B, 0x0A };

            switch (line.type)
            {
                case BARCODE_TYPE_UPCA:
                    byteArray.Add(barcodeTypeA);
                    break;

                case BARCODE_TYPE_CODE39:
                    byteArray.Add(barcodeTypeB);
                    break;

                case BARCODE_TYPE_PDF417:
                    byteArray.Add(barcodeTypeC);
                    break;
            }

            // Barcode data is UTF-8 encoded, unlike text lines, which go through iso8859Bytes.
            byteArray.Add(Encoding.UTF8.GetBytes(line.data));
            byteArray.Add(new byte[1]);
        }

        private void printLines(MePOSReceiptFeedLine line)
        {
            // A count of zero adds nothing. Larger counts keep only their low 8 bits, so 256 would
            // be sent as 0.
            if (line.lines == 0)
                return;

            byte[] printerLineFeed = { MULTI_LINE_FEED, (byte)line.lines };
            byteArray.Add(printerLineFeed);
        }

        private void printTextLine(MePOSReceiptTextLine line)
        {
            string lineStr = "";

            if (line.text.Length > 0)
            {
                lineStr += addJustification(line.position);
                lineStr += addTextFlags(line.style);
                lineStr += addTextSize(line.size);
                lineStr += addText(line.text);
                lineStr += cancelTextFlags(line.style);
            }

            byteArray.Add(Encoding.UTF8.GetBytes(lineStr + "\n"));
        }

        /// <summary>
        /// Returns pixels as packed ARGB ints indexed [row][column]. It reads one pixel at a time
        /// with GetPixel, which costs width times height calls.
        /// </summary>
        int[][] getPixelsSlow(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;

            int[][] result = new int[height][];
            for (int row = 0; row < height; row++)
            {
                result[row] = new int[width];
                for (int col = 0; col < width; col++)
                {
                    result[row][col] = ToArgb(image.GetPixel(col, row));
                }
            }
            return result;
        }

        /// <summary>
        /// Packs the colour as 0xAARRGGBB. Opaque pure red gives 0xFFFF0000, which is a negative
        /// int because alpha sets the top bit.
        /// </summary>
        private int ToArgb(Color color)
        {
            byte alpha = color.A;
            int red = color.R;
            int green = color.G;
            int blue = color.B;

            return alpha << 24 | red << 16 | green << 8 | blue;
        }

        /// <summary>
        /// Each 24-row band becomes one chunk: the bit-image mode command, the column count as two
        /// little-endian bytes, three bytes per column from recollectSlice, then a line feed. For a
        /// 288-wide image the count bytes are 0x20, 0x01 and a band is 3 + 2 + 864 + 1 = 870 bytes.
        /// A 200-row image gives 9 bands, and the last band holds 8 real rows.
        /// </summary>
        private void printImage(int[][] pixels)
        {
            for (int y = 0; y < pixels.Length; y += 24)
            {

                int pLen = 5000; // It has been choosen 5000 because it is a suficient big number.
                // pLen only sets the stream's starting capacity; the MemoryStream grows if a band
                // needs more.
                MemoryStream outputStream = new MemoryStream(pLen);
                outputStream.Write(SELECT_BIT_IMAGE_MODE_LOW, 0, SELECT_BIT_IMAGE_MODE_LOW.Length);
                byte[] cLen = new byte[2] { (byte)(0xFF & pixels[y].Length), (byte)((0xFF00 & pixels[y].Length) >> 8) };

                outputStream.Write(cLen, 0, cLen.Length);
                for (int x = 0; x < pixels[y].Length; x++)
                {
                    cLen = recollectSlice(y, x, pixels);
                    outputStream.Write(cLen, 0, cLen.Length);

                }
                outputStream.Write(LINE_FEED, 0, LINE_FEED.Length);

                // Position equals the number of bytes written. Rewinding and reading that many
                // bytes copies exactly this band into temp.
                long bytesCount = outputStream.Position;
                outputStream.Position = 0;
                byte[] temp = new byte[bytesCount];
                outputStream.Read(temp, 0, temp.Length);

                byteArray.Add(temp);
            }

        }


        /// <summary>
        /// Builds the three vertical bytes for column x of the band that starts at row y. Byte i
        /// covers rows y+8i to y+8i+7, with the top row in the most significant bit. Rows past the
        /// end of the image stay 0, so a short final band prints blank below the picture.
        /// </summary>
        byte[] recollectSlice(int y, int x, int[][] img)
        {
            byte[] slices = new byte[3];
            for (int yy = y, i = 0; yy < y + 24 && i < 3; yy += 8, i++)
            {
                byte slice = 0;
                for (int b = 0; b < 8; b++)
                {
                    int yyy = yy + b;
                    if (yyy >= img.Length)
                    {
                        continue;
                    }
                    int col = img[yyy][x];
                    bool v = shouldPrintColor(col);
                    slice |= (byte)((v ? 1 : 0) << (7 - b));
                }
                slices[i] = slice;
            }
            return slices;
        }


        /// <summary>
        /// A pixel prints only if it is fully opaque and its weighted luminance is below 127. Grey
        /// (100,100,100) scores 100 and prints; grey (127,127,127) scores 127 and stays blank.
        /// </summary>
        private bool shouldPrintColor(int col)
        {
            int threshold = 127;          //setting the threshold/range between the gray scale
            if (((col >> 24) & 0xff) != 0xff)
            {
                return false;       // Ignore Transparent pixels
            }

            int r = (col >> 16) & 0xff;
            int g = (col >> 8) & 0xff;
            int b = col & 0xff;

            return (int)(0.299 * r + 0.587 * g + 0.114 * b) < threshold;
        }

        /// <summary>
        /// Each set bit adds its set command. The byte arrays become string characters so they can
        /// be joined with text. Every command byte is below 0x80, so it passes through the later
        /// UTF-8 to ISO-8859-1 conversion unchanged.
        /// </summary>
        private String addTextFlags(int lineStyle)
        {
            String flagsStr = "";

            if ((lineStyle & TEXT_STYLE_BOLD) == TEXT_STYLE_BOLD)
            {
                flagsStr += Encoding.UTF8.GetString(SET_BOLD);
            }
            if ((lineStyle & TEXT_STYLE_ITALIC) == TEXT_STYLE_ITALIC)
            {
                flagsStr += Encoding.UTF8.GetString(SET_ITALIC);
            }
            if ((lineStyle & TEXT_STYLE_UNDERLINED) == TEXT_STYLE_UNDERLINED)
            {
                flagsStr += Encoding.UTF8.GetString(SET_UNDERLINED);
            }
            if ((lineStyle & TEXT_STYLE_INVERSE) == TEXT_STYLE_INVERSE)
            {
                flagsStr += Encoding.UTF8.GetString(SET_INVERSE);
            }

            return flagsStr;
        }

        /// <summary>
        /// Mirrors addTextFlags with the cancel commands, so a style applied to one text does not
        /// carry over into the next.
        /// </summary>
        private String cancelTextFlags(int lineStyle)
        {
            String flagsStr = "";

            if ((lineStyle & TEXT_STYLE_BOLD) == TEXT_STYLE_BOLD)
            {
                flagsStr += Encoding.UTF8.GetString(CANCEL_BOLD);
            }
            if ((lineStyle & TEXT_STYLE_ITALIC) == TEXT_STYLE_ITALIC)
            {
                flagsStr += Encoding.UTF8.GetString(CANCEL_ITALIC);
            }
            if ((lineStyle & TEXT_STYLE_UNDERLINED) == TEXT_STYLE_UNDERLINED)
            {
                flagsStr += Encoding.UTF8.GetString(CANCEL_UNDERLINED);
            }
            if ((lineStyle & TEXT_STYLE_INVERSE) == TEXT_STYLE_INVERSE)
            {
                flagsStr += Encoding.UTF8.GetString(CANCEL_INVERSE);
            }

            return flagsStr;
        }

        private String addJustification(int justification)
        {
            String justificationStr = "";

            if ((justification & TEXT_POSITION_LEFT) == TEXT_POSITION_LEFT)
            {
                justificationStr += Encoding.UTF8.GetString(JUSTIFY_LEFT);
            }
            if ((justification & TEXT_POSITION_CENTER) == TEXT_POSITION_CENTER)
            {
                justificationStr += Encoding.UTF8.GetString(JUSTIFY_CENTER);
            }
            if ((justification & TEXT_POSITION_RIGHT) == TEXT_POSITION_RIGHT)
            {
                justificationStr += Encoding.UTF8.GetString(JUSTIFY_RIGHT);
            }

            return justificationStr;
        }

        private String addTextSize(int size)
        {
            String sizeStr = "";

            if ((size & TEXT_SIZE_NORMAL) == TEXT_SIZE_NORMAL)
            {
                sizeStr += Encoding.UTF8.GetString(SET_SIZE_NORMAL);
            }
            if ((size & TEXT_SIZE_WIDE) == TEXT_SIZE_WIDE)
            {
                sizeStr += Encoding.UTF8.GetString(SET_SIZE_WIDE);
            }

            return sizeStr;
        }

        /// <summary>
        /// Builds the feed command for the header. headerFeed is cast to byte, like the other feed
        /// counts.
        /// </summary>
        private byte[] addHeader(int headerFeed)
        {
            byte[] printerLineFeed = { MULTI_LINE_FEED, (byte)headerFeed };
            return printerLineFeed;
        }

        /// <summary>
        /// Wraps the text between the code page 1252 command and the default code page command. The
        /// UTF-8 encode and decode round trip returns ordinary text unchanged. If it throws, the
        /// error is logged and the text is left out, but both code page commands remain.
        /// </summary>
        private String addText(string text)
        {
            String lineStr = Encoding.UTF8.GetString(SET_CODE_PAGE_1252);
            try
            {
                byte[] textBytes = Encoding.UTF8.GetBytes(text);
                lineStr += Encoding.UTF8.GetString(textBytes);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            lineStr += Encoding.UTF8.GetString(SET_CODE_PAGE_DEFAULT);

            return lineStr;
        }

        /// <summary>
        /// The product is truncated to int and then to its low byte: a height of 0.5 gives 77, and
        /// 1.0 gives 154.
        /// </summary>
        private byte calculateHeightData(double height)
        {
            return (byte)(int)(height * HEIGHT_RATIO);
        }

        /// <summary>
        /// Gives one byte per character for text in the Latin-1 range; for example, é becomes one
        /// byte instead of its two UTF-8 bytes. Characters outside that range are replaced by the
        /// encoding's fallback character.
        /// </summary>
        private byte[] iso8859Bytes(string message)
        {
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            var utf8 = Encoding.UTF8;
            var bytes = utf8.GetBytes(message);
            return Encoding.Convert(utf8, latin1, bytes);
        }

    }
}
