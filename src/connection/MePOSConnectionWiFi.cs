/*
 * Talks to the device over TCP at the configured IP address and port. Each exchange opens a new
 * client, waiting up to 200 ms for the connect, and closes it afterwards. Raw reads are the same
 * as framed reads. The constructor marks the instance as the WIFI type.
 */
using System;
using System.Net.Sockets;

namespace com.dorbeza.meposconnect.connection
{
    internal class MePOSConnectionWiFi : AbstractConnectionManager
    {
        private TcpClient socket;
        public MePOSConnectionWiFi() : base()
        {
            connectionState = 1;
            type = MePOSConnectionType.WIFI;
        }

        protected override void openConnection()
        {
            this.socket = new TcpClient();
            // Wait returns false on timeout without throwing, so a connect still pending after 200
            // ms surfaces as an error on the next stream call, which the base retry loops catch.
            socket.ConnectAsync(MePOSIPAddress, MePOSPort).Wait(TIMEOUT);
            mWiFiRunning = true;
        }

        protected override void closeConnection()
        {
            if (this.socket != null)
            {
                try
                {
                    this.socket.Close();
                }
                catch (Exception e)
                {
                    Console.Error.Write(e);
                }
            }
        }

        public override void disconnect()
        {
            this.closeConnection();
        }

        protected override int readFromMePOSRaw(byte[] output)
        {
            return this.readFromMePOS(output);
        }

        protected override int readFromMePOS(byte[] output)
        {
            try
            {
                // Reads at most 1024 bytes; every caller in the base class passes a 1024-byte
                // buffer. A SocketException is reported as 0 bytes read.
                return socket.GetStream().Read(output, 0, 1024);
            }
            catch (SocketException se)
            {
                Console.Error.Write(se);
                return 0;
            }
        }

        protected override int writeToMePOS(byte[] input)
        {
            socket.GetStream().Write(input, 0, input.Length);
            socket.GetStream().Flush();
            return input.Length;
        }
    }

}
