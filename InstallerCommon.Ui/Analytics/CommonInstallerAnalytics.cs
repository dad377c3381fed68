namespace InstallerCommon.Ui.Analytics
{
    /// <summary>
    /// The analytics events the shared installer code sends; each product says how.
    /// </summary>
    public abstract class CommonInstallerAnalytics
    {
        public abstract void TrackPermileReceivedFromWeb();

        public abstract void TrackPermileGenerated();
    }

    /// <summary>
    /// The custom dimensions an analytics event can carry.
    /// </summary>
    public enum Dimension
    {
        ErrorCode,
        LifeTime,
        Language
    }
}
