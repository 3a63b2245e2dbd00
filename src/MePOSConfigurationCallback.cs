namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// Receives the progress steps of a network module configuration and its completion.
    /// </summary>
    public interface MePOSConfigurationCallback
    {
        void onConfigurationProgress(int step, string message);

        void onConfigurationCompleted();
    }
}
