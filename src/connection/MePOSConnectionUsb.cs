/*
 * Finds the device's serial port by matching USB vendor and product ids against Windows registry
 * device keys. It opens the first match at 115200 baud, 8 data bits, no parity and one stop bit,
 * with 200 ms timeouts, when the object is constructed. The base class's read and write hooks then
 * go through a UsbWrapper around that port. Because the port stays open from construction until
 * disconnect, the per-exchange open and close hooks are empty. connectionState becomes
 * connected-USB only after the port has actually opened.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace com.dorbeza.meposconnect.connection
{
    public class MePOSConnectionUsb : AbstractConnectionManager
    {

        private SerialPort mPort;
        private UsbWrapper usbSerialPort;
        /// <summary>
        /// The result of connectUSB is ignored. When no device or port is found, usbSerialPort
        /// stays null and connectionState keeps its earlier value, so checkUSBConnection then
        /// throws.
        /// </summary>
        public MePOSConnectionUsb() : base()
        {

            mLogger = new MePOSLogger();
            connectUSB();
        }

        protected override void openConnection()
        {
        }

        protected override void closeConnection()
        {
        }

        /// <summary>
        /// Sets DTR and waits 100 ms before closing an open port. The port is disposed whether or
        /// not it was open, and the state becomes not connected. An IOException is only printed and
        /// leaves the state as it was.
        /// </summary>
        public override void disconnect()
        {
            System.Console.WriteLine("Request to disconnect USB");
            try
            {
                if (mPort.IsOpen)
                {
                    mPort.DtrEnable = true;
                    Thread.Sleep(100);
                    mPort.Close();
                }
                mPort.Dispose();
                connectionState = Constants.Status.STATUS_NOT_CONNECTED;
            }
            catch (System.IO.IOException e)
            {
                Console.Out.WriteLine("USB Disconnect error - " + e.Message);
            }
        }

        /// <summary>
        /// Both read hooks perform the same unframed read through UsbWrapper with the 200 ms
        /// timeout.
        /// </summary>
        protected override int readFromMePOS(byte[] output)
        {
            return usbSerialPort.read(output, TIMEOUT);
        }

        protected override int readFromMePOSRaw(byte[] output)
        {
            return usbSerialPort.readRaw(output, TIMEOUT);
        }

        protected override int writeToMePOS(byte[] input)
        {
            return usbSerialPort.write(input, TIMEOUT);
        }

        protected bool connectUSB()
        {
            List<String> mListeningPorts;
            // Lists every COM port registered for this vendor and product id pair; only the first
            // one is used.
            mListeningPorts = ComPortNames("2C8E", "2404");

            if (!mListeningPorts.Any())
            {
                Console.Out.WriteLine("Unable to find connected MePOS");
                return false;
            }

            try
            {

                // An existing port object keeps its settings and is only reopened if it is closed.
                if (mPort == null)
                {
                    mPort = new SerialPort();
                    mPort.PortName = mListeningPorts[0];
                    mPort.BaudRate = 115200;
                    mPort.DataBits = 8;
                    mPort.StopBits = StopBits.One;
                    mPort.Parity = Parity.None;
                    mPort.ReadTimeout = TIMEOUT;
                    mPort.WriteTimeout = TIMEOUT;
                }
                if (mPort != null)
                {
                    if (!mPort.IsOpen)
                    {
                        mPort.Open();
                    }
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                // Only IO and access errors are caught here; the IsOpen check below then returns
                // false.
                Console.WriteLine("Unable to open port - " + mListeningPorts[0] + " " + e.Message);
            }

            if (!mPort.IsOpen)
            {
                Console.WriteLine("Unable to open port - " + mListeningPorts[0]);
                return false;
            }

            System.Console.WriteLine("Port " + mListeningPorts[0] + " opened successfully.");
            mWiFiRunning = false;
            Console.WriteLine("MePOS USB connection successful!");
            // The wrapper and the connected state are set only once the port is open.
            usbSerialPort = new UsbWrapper(mPort);
            connectionState = Constants.Status.STATUS_CONNECTED_USB;
            return true;
        }
        /// <summary>
        /// Walks HKLM\SYSTEM\CurrentControlSet\Enum for device keys matching "VID_x", any one
        /// character, then "PID_y", ignoring case. It collects each instance's "Device Parameters"
        /// PortName; an instance without one is skipped, and no Enum key at all gives none.
        /// </summary>
        private List<String> ComPortNames(String VID, String PID)
        {

            Regex _rx = new Regex(string.Format(@"^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);

            List<String> _comList = new List<string>();
            RegistryKey _rkLM = Registry.LocalMachine;
            RegistryKey _rkEnum = _rkLM.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            if (_rkEnum == null)
                return _comList;
            foreach (String _s1 in _rkEnum.GetSubKeyNames())
            {
                RegistryKey _rk1 = _rkEnum.OpenSubKey(_s1);
                foreach (String _s2 in _rk1.GetSubKeyNames())
                {
                    if (_rx.Match(_s2).Success)
                    {
                        RegistryKey _rk2 = _rk1.OpenSubKey(_s2);
                        foreach (String _s3 in _rk2.GetSubKeyNames())
                        {
                            RegistryKey _rk3 = _rk2.OpenSubKey(_s3).OpenSubKey("Device Parameters");
                            if (_rk3 != null && _rk3.GetValue("PortName") != null)
                                _comList.Add((String)_rk3.GetValue("PortName"));
                        }
                    }
                }
            }
            return _comList;
        }
    }
}
