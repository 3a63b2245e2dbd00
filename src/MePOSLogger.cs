/*
 * Formats log lines with a time prefix and hands them to LogEvent subscribers; separately, write
 * and the private file helper append raw text to a named file.
 */
using System;

namespace com.dorbeza.meposconnect
{
    public class MePOSLoggerEvent : EventArgs
    {
        private readonly string log;

        public MePOSLoggerEvent(string log)
        {
            this.log = log;
        }

        public string Log
        {
            get { return log; }
        }
    }

    /// <summary>
    /// Log lines go only to LogEvent subscribers; write appends text to a file.
    /// </summary>
    public class MePOSLogger {

        private string absolutePath;


        public MePOSLogger()
        {
        }

        public event LogEventHandler LogEvent;

        public delegate void LogEventHandler(object sender, MePOSLoggerEvent args);

        protected virtual void OnNewListEntry(string test)
        {
            // With no subscriber the line is dropped silently.
            if (LogEvent != null)
            {
                LogEvent.Invoke(
                    this,
                    new MePOSLoggerEvent(test));
            }
        }

        public void log(string log)
        {
            String format = "HH:mm:ss.fff";
            // Example: log("ready") at 14:03:07.042 local time becomes "14:03:07.042 : ready\r\n",
            // with no date.
            log = DateTime.Now.ToString(format) + " : " + log + "\r\n";
            this.OnNewListEntry(log);
        }

        private void logToBroadcast(String log) {
        }

        private void logToFile(String log) {

            // A relative name, so the file lands in the process's current working directory;
            // AppendAllText creates it if missing.
            write("log_file.txt",log);
        }

        public void write(string fileName, string data) {
            System.IO.File.AppendAllText(fileName, data);
        }
    }
}
