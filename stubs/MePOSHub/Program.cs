// Stand-in for the POS hub device: starts the Hub (see Hub.cs) until Ctrl+C or SIGTERM.
//   mono MePOSHub.exe [--not-ready] [--jobs FILE]
// --not-ready sets its printer not ready; --jobs appends each print job's bytes to FILE.
using System;
using Mono.Unix;
using Mono.Unix.Native;

namespace com.dorbeza.meposconnect.hub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Hub hub = new Hub();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--not-ready") hub.PrinterReady = false;
                else if (args[i] == "--jobs" && i + 1 < args.Length) hub.JobsFile = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: MePOSHub.exe [--not-ready] [--jobs FILE]");
                    Environment.Exit(2);
                }
            }
            UnixSignal[] stop = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            hub.Start();
            Console.WriteLine("hub: printer " + (hub.PrinterReady ? "ready" : "not ready") + "; Ctrl+C stops");
            UnixSignal.WaitAny(stop);
            hub.Dispose();
        }
    }
}
