using System.Collections.Generic;
using System.Linq;
using com.dorbeza.meposconnect;
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;

/// <summary>
/// A connection that keeps every frame written and acknowledges each one, for the rules that
/// depend on what goes on the wire.
/// </summary>
public class RecordingConnection : AbstractConnectionManager
{
    public readonly List<byte[]> Written = new List<byte[]>();

    public RecordingConnection(MePOSConnectionType type)
    {
        this.type = type;
    }

    /// <summary>
    /// The messages written, decoded.
    /// </summary>
    public List<GAFAMessage> Messages()
    {
        return Written.SelectMany(w => new LinkDecoder16().processByteLump(new ByteLump(w), 0))
            .Select(l => new GAFAMessage(l.payload)).ToList();
    }

    public override void disconnect() { }

    protected override void openConnection() { }

    protected override void closeConnection() { }

    protected override int writeToMePOS(byte[] input)
    {
        Written.Add(input);
        return input.Length;
    }

    protected override int readFromMePOS(byte[] output)
    {
        SwitchDataMessage ack = new SwitchDataMessage(new byte[0]);
        ack.setCommand(false);
        byte[] frame = new MessageBuilder(ack).build();
        frame.CopyTo(output, 0);
        return frame.Length;
    }

    protected override int readFromMePOSRaw(byte[] output)
    {
        return readFromMePOS(output);
    }
}
