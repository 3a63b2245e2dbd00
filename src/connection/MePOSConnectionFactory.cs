/*
 * Gives a WiFi connection only for WIFI; every other type, USB included, gets a new USB
 * connection, which tries to open its port at once.
 */
namespace com.dorbeza.meposconnect.connection
{
    public class MePOSConnectionFactory
    {

        public AbstractConnectionManager getInstance(MePOSConnectionType type)
        {
            switch (type)
            {
                case MePOSConnectionType.USB:
                    return new MePOSConnectionUsb();
                case MePOSConnectionType.WIFI:
                    return new MePOSConnectionWiFi();
                default:
                    return new MePOSConnectionUsb();
            }
        }
    }
}
