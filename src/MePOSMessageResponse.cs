namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// The single outcome ResponseMatcher reduces a hub reply to.
    /// </summary>
    public enum MePOSMessageResponse
    {
        UNKNOWN,
        TIMEOUT,
        IGNORE,
        WIFI_ACKNOWLEDGED,
        PRINT_ACKNOWLEDGED,
        ERROR_PRINTER_NOT_OK,
        IO_CHANGE_OK,
        PRINTER_STATUS_OK,
        PRINTER_STATUS_NOT_READY,
        CASH_DRAWER_STATE_1,
        CASH_DRAWER_STATE_2
    }
}
