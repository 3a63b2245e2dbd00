namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// USB comes first so that it is the default value: MePOSConnectionUsb never sets its type.
    /// </summary>
    public enum MePOSConnectionType
    {
        USB,
        WIFI
    }
}
