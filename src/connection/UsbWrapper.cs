using System;
using System.IO.Ports;
using System.Reflection;
using log4net;
using com.dorbeza.meposconnect.linklayer;

namespace com.dorbeza.meposconnect.connection
{
    /// <summary>
    /// The timeoutMillis arguments are ignored; the SerialPort's own ReadTimeout and WriteTimeout
    /// apply.
    /// </summary>
    internal class UsbWrapper
    {
        private readonly static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private SerialPort mPort;
        public const int DEFAULT_READ_BUFFER_SIZE = 1024;
        public const int DEFAULT_WRITE_BUFFER_SIZE = 1024;
        private byte[] mReadBuffer;
        private byte[] mWriteBuffer;
        private LinkDecoder16 linkdecoder;

        public UsbWrapper(SerialPort serialPort)
        {
            mPort = serialPort;
            mReadBuffer = new byte[DEFAULT_READ_BUFFER_SIZE];
            mWriteBuffer = new byte[DEFAULT_WRITE_BUFFER_SIZE];
            linkdecoder = new LinkDecoder16();
        }

        public int read(byte[] dest, int timeoutMillis)
        {
            int numBytesRead;
            try
            {
                // Goes through a 1024-byte staging buffer, so a longer dest makes Read throw. Any
                // exception, a read timeout included, is reported as 0 bytes. Bytes still pending
                // after this read stay for the next one.
                numBytesRead = mPort.Read(mReadBuffer, 0, dest.Length);
                System.Array.Copy(mReadBuffer, 0, dest, 0, numBytesRead);
            }
            catch (Exception)
            {
                numBytesRead = 0;
            }
            return numBytesRead;
        }

        public int readRaw(byte[] dest, int timeoutMillis)
        {
            return this.read(dest, timeoutMillis);
        }

        public int write(byte[] src, int timeoutMillis)
        {
            // Pending input is dropped before sending so the next read starts after this write;
            // earlier output still on its way is kept. A src over 1024 bytes throws from Array.Copy.
            mPort.DiscardInBuffer();

            Array.Copy(src, 0, mWriteBuffer, 0, src.Length);
            mPort.Write(mWriteBuffer, 0, src.Length);

            return src.Length;
        }
    }

}
