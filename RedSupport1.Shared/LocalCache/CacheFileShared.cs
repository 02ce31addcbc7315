using System;
using System.IO;

namespace RedSupport1.Shared.LocalCache
{
    /// <summary>
    /// State shared by the cache writers and the cache upload
    /// </summary>
    internal static class CacheFileShared
    {
        /// <summary>
        /// Taken by every writer and by the upload, so no file is read while it is written
        /// </summary>
        internal static readonly object globalSync = new object();

        /// <summary>
        /// RedSupport/Cache under the user's local application data folder
        /// </summary>
        internal static string CacheFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RedSupport", "Cache"); }
        }
    }
}
