namespace Core.Common
{
    /// <summary>
    /// Where a loader's data came from, or that it is still waiting for it.
    /// </summary>
    public enum LoadSource
    {
        None,
        Undefined,
        Default,
        Waiting,
        Cache,
        Local,
        Net,
        Server,
        PF,
        REMOTE,
        NetworkCache,
        S3,
        EmbeddedClient,
        EmbeddedAddressables,
        StreamingAssets,
    }
}
