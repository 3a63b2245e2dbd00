using System;
using System.Collections.Generic;
using System.Threading;
using com.dorbeza.meposconnect;
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.hub;
using Xunit;

// The hub's port 8080 and PrinterQueue's static state are shared, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One hub stand-in, in process, for every test that needs a hub.
/// </summary>
public class HubFixture : IDisposable
{
    public readonly Hub Hub = new Hub();

    public HubFixture()
    {
        Hub.Start();
    }

    /// <summary>
    /// Each call makes a new WiFi connection from the factory, set to the hub's address but not
    /// opened.
    /// </summary>
    public AbstractConnectionManager Wifi()
    {
        AbstractConnectionManager connection = new MePOSConnectionFactory().getInstance(MePOSConnectionType.WIFI);
        connection.setConnectionIPAddress(Hub.ADDRESS);
        return connection;
    }

    public AbstractConnectionManager Usb()
    {
        return new MePOSConnectionFactory().getInstance(MePOSConnectionType.USB);
    }

    /// <summary>
    /// Polls every 50 ms for at most seconds * 20 tries. The default of 10 gives 200 tries, about
    /// 10 s. It checks once more at the end, so a condition that turns true late still passes.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int seconds = 10)
    {
        for (int i = 0; i < seconds * 20 && !condition(); i++)
        {
            Thread.Sleep(50);
        }
        Assert.True(condition());
    }

    public void Dispose()
    {
        Hub.Dispose();
    }
}

/// <summary>
/// The "hub" collection gets one HubFixture, shared by all of its tests.
/// </summary>
[CollectionDefinition("hub")]
public class HubCollection : ICollectionFixture<HubFixture>
{
}

/// <summary>
/// Writes each printer notice as one line.
/// </summary>
public class RecordingCallback : MePOSPrinterCallback, MePOSConfigurationCallback
{
    /// <summary>
    /// Every add locks Notices, so a reader should lock it too.
    /// </summary>
    public readonly List<string> Notices = new List<string>();

    public void onPrinterStarted(MePOSConnectionType type, string ipAddress) { lock (Notices) Notices.Add("started " + type); }

    public void onPrinterCompleted(MePOSConnectionType type, string ipAddress) { lock (Notices) Notices.Add("completed " + type); }

    public void onPrinterError(MePOSException exception) { lock (Notices) Notices.Add("error " + exception.Message); }

    public void onConfigurationProgress(int step, string message) { lock (Notices) Notices.Add("step " + step); }

    public void onConfigurationCompleted() { lock (Notices) Notices.Add("configured"); }
}
