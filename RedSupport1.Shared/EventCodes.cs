namespace RedSupport1.Shared
{
    /// <summary>
    /// Predefined event codes for common/important events
    /// </summary>
    public enum EventCodes
    {
        /// <summary>
        /// The client library failed to upload an error report.  This may be due to a communication problem or server-side log failure, or the Red Support website may be down or under attack.
        /// </summary>
        RedSupport_UploadFailed,

        /// <summary>
        /// The client library failed to save an event to the local cache.  This could be due to permissions problems or space issues.
        /// </summary>
        RedSupport_LocalCacheWriteFailed,

        /// <summary>
        /// The library failed to remove the transmitted event from the local cache.  Restart the component and manually clear the files if this persists to prevent unnecessary spamming of reports
        /// </summary>
        RedSupport_CacheDeleteFailed,
        
        /// <summary>
        /// Re-uploading of cached events failed unexpectedly
        /// </summary>
        RedSupport_CacheProcessFailed,

        /// <summary>
        /// Opening and reading the specified cache file failed, and will be tried later
        /// </summary>
        RedSupport_CacheOpenFailed,

        /// <summary>
        /// A broadcast request was issued
        /// </summary>
        RedSupport_BroadcastRequest,

        /// <summary>
        /// A broadcast was processed for display
        /// </summary>
        RedSupport_BroadcastProcessed,

        /// <summary>
        /// The broadcast server call failed, and will be retried later
        /// </summary>
        RedSupport_BroadcastRequestFailed,

        /// <summary>
        /// The Support UI failed to load due to an Assembly Resolving error
        /// </summary>
        RedSupport_SupportUINotLoaded,

        /// <summary>
        /// Heartbeat event sent to Red Support to verify this component is still alive
        /// </summary>
        RedSupport_Heartbeat,
        
        /// <summary>
        /// A cache file was processed for upload
        /// </summary>
        RedSupport_ProcessedCacheFile,

        /// <summary>
        /// A recover upload is starting
        /// </summary>
        RedSupport_StartingRecoveredUpload,

        /// <summary>
        /// A chunk of recovered events was sent successfully
        /// </summary>
        RedSupport_SentRecoveredChunk,
    }
}
