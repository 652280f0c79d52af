namespace Core.Common
{
    /// <summary>
    /// Where a loader's data came from, or that it is still waiting for it. The loaders name one state
    /// under several names: those are aliases of one value.
    /// </summary>
    public enum LoadSource
    {
        None,
        Undefined = None,
        Default = None,
        Waiting = None,
        EmbeddedClient = None,
        Cache,
        Local = Cache,
        Net,
        Server = Net,
        PF = Net,
        REMOTE = Net,
        NetworkCache = Net,
        S3,
        EmbeddedAddressables,
        StreamingAssets,
    }
}
