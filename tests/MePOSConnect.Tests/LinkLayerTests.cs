/*
 * Exercises link framing on its own. LinkEncoder wraps a payload in one frame, and LinkDecoder16
 * scans a buffer and returns the payload of each good frame in order. For short payloads the bytes
 * tests show the layout: 0x7E, a length byte, the payload with 0x7E and 0x7D escaped, a two-byte
 * CRC with the high byte first, then 0x7E.
 */
using System;
using System.Linq;
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using Xunit;

public class LinkLayerTests
{
    private static byte[] Encode(byte[] payload)
    {
        ByteLump[] lumps = new LinkEncoder().processByteLump(new ByteLump(payload), 0);
        Assert.Single(lumps);
        return lumps[0].payload;
    }

    private static byte[][] Decode(byte[] data)
    {
        return new LinkDecoder16().processByteLump(new ByteLump(data), 0).Select(l => l.payload).ToArray();
    }

    [Fact]
    public void MessageOver255BytesIsOneFrameAndDecodesBack()
    {
        byte[] payload = Enumerable.Range(0, 1100).Select(i => (byte)i).ToArray();
        byte[] frame = Encode(payload);

        Assert.Equal(0x7E, frame[0]);
        Assert.Equal(0x7E, frame[frame.Length - 1]);
        // Payload values 0 to 1099, cast to byte, include 0x7E several times. They are escaped, so
        // only the two flags remain.
        Assert.Equal(2, frame.Count(b => b == 0x7E));
        Assert.Equal(payload, Assert.Single(Decode(frame)));
    }

    [Fact]
    public void TwoFramesInZeroPaddedBufferDecodeInOrder()
    {
        byte[] first = Encode(new byte[] { 1, 2, 3 }), second = Encode(new byte[] { 4, 5 });
        byte[] buffer = new byte[1024];
        first.CopyTo(buffer, 10);
        second.CopyTo(buffer, 10 + first.Length + 5);

        // The decoder skips the zero padding before, between and after the frames.
        byte[][] payloads = Decode(buffer);

        Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 4, 5 } }, payloads);
        Assert.Empty(Decode(new byte[1024]));
    }

    [Fact]
    public void FrameWithWrongCrcOrLengthIsDropped()
    {
        byte[] badCrc = Encode(new byte[] { 1, 2, 3 });
        // The second-to-last byte is the CRC's low byte, so flipping one bit makes the check fail.
        badCrc[badCrc.Length - 2] ^= 0x01;
        byte[] badLength = Encode(new byte[] { 6, 7 });
        // The length byte now claims 5 bytes where only 2 follow. The decoder must drop both
        // broken frames and still find the good one after them.
        badLength[1] = 5;
        byte[] good = Encode(new byte[] { 9 });

        byte[][] payloads = Decode(badCrc.Concat(badLength).Concat(good).ToArray());

        Assert.Equal(new[] { new byte[] { 9 } }, payloads);
    }

    [Fact]
    public void FlagAndEscapeBytesAreStuffed()
    {
        byte[] frame = Encode(new byte[] { 0x7E, 0x41, 0x7D });

        // 0x7E, length 3, 0x7D 0x5E, 0x41, 0x7D 0x5D, CRC, 0x7E
        Assert.Equal(new byte[] { 0x7E, 0x03, 0x7D, 0x5E, 0x41, 0x7D, 0x5D }, frame.Take(7).ToArray());
        Assert.Equal(new byte[] { 0x7E, 0x41, 0x7D }, Assert.Single(Decode(frame)));
    }

    [Fact]
    public void CrcIsCcittOverLengthAndPayload()
    {
        // CRC-16/CCITT with init 0xFFFF gives 0x29B1 for "123456789".
        byte[] frame = new LinkEncoder().processByteLump(new ByteLump(new byte[0]), 0)[0].payload;
        Assert.Equal(0x29B1, LinkEncoder.crc16(System.Text.Encoding.ASCII.GetBytes("123456789"), 9));
        int crc = LinkEncoder.crc16(new byte[] { 0 }, 1);
        // An empty payload gives a frame with length 0, and its CRC covers just that single length
        // byte.
        Assert.Equal(new byte[] { 0x7E, 0x00, (byte)(crc >> 8), (byte)crc, 0x7E }, frame);
    }

    [Fact]
    public void MessageBuilderOutputDecodesToTheHeaderItSet()
    {
        byte[] frame = new MessageBuilder(new SwitchDataMessage(new byte[] { 0xAA, 0xBB }))
            .withSourceChannel(0).withSourceNode(3).withDestinyChannel(4).withDestinynode(1)
            .withTagNumber(7).build();

        GAFAMessage message = new GAFAMessage(Assert.Single(Decode(frame)));

        // The header comes back as destination node, destination channel, source node, source
        // channel and tag, the reverse of the builder calls. Two more bytes then come before the
        // content.
        Assert.Equal(new byte[] { 1, 4, 3, 0, 7, 1, 0x4E, 0xAA, 0xBB }, message.payload);
        Assert.True(message.isCommand());
        Assert.Equal(new byte[] { 0xAA, 0xBB }, message.getMessageSpecificContent());
    }
}
