namespace com.dorbeza.meposconnect
{
    public static class Constants
    {
        /// <summary>
        /// Connection states. MePOSConnectionWiFi sets 1 itself.
        /// </summary>
        public static class Status
        {
            public const int STATUS_NOT_INITIALISED = -1;
            public const int STATUS_NOT_CONNECTED = 0;
            public const int STATUS_CONNECTED_USB = 2;
        }

        /// <summary>
        /// Steps of a network module configuration, in the order they are reported.
        /// </summary>
        public static class ConfigurationCallback
        {
            public const int STEP_INIT_COMMAND_MODE = 1;
            public const int STEP_SENDING_CONFIG = 2;
            public const int STEP_REBOOTING = 3;
            public const int STEP_INIT_NORMAL_MODE = 4;
            public const int STEP_WAITING_COMPLETE = 5;
        }
    }
}
