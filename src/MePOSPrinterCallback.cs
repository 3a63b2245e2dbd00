/*
 * Defines the callbacks a printer job reports through: start and completion, each with the
 * connection type and IP address, or an error carrying a MePOSException.
 */
using System;
namespace com.dorbeza.meposconnect
{

    public interface MePOSPrinterCallback
    {
        void onPrinterStarted(MePOSConnectionType type, String ipAddress);

        void onPrinterCompleted(MePOSConnectionType type, String ipAddress);

        void onPrinterError(MePOSException exception);


    }

    /// <summary>
    /// No-op implementation for callers that must pass a callback but ignore printer events.
    /// </summary>
    public class StubPrinterCallback : MePOSPrinterCallback
    {

        public void onPrinterStarted(MePOSConnectionType type, string ipAddress)
        {
        }

        public void onPrinterCompleted(MePOSConnectionType type, string ipAddress)
        {
        }

        public void onPrinterError(MePOSException exception)
        {
        }
    }

}
