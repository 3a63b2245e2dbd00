namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// Marks a connection to the hub; AbstractConnectionManager holds all of its members.
    /// </summary>
    public interface MePOSConnectionManager
    {
    }
}
