namespace HTTP
{
    /// <summary>
    /// The class that captures all information about a disk-cache operation that the plugin is currently executing.
    /// </summary>
    public class DiskCacheOperation
    {
        /// <summary>
        /// True if the operation is finished.
        /// </summary>
        public bool isDone;

        /// <summary>
        /// True if the content loaded from the disk-cache instead of downloaded from server.
        /// </summary>
        public bool fromCache;

        /// <summary>
        /// Reference to the current processing Request.
        /// </summary>
        public Request request;
    }
}
