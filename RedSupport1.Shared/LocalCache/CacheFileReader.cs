using System.IO;

namespace RedSupport1.Shared.LocalCache
{
    /// <summary>
    /// Finds the files in the cache folder
    /// </summary>
    public class CacheFileReader
    {
        /// <summary>
        /// Full paths of the .cache files; none when the folder does not exist
        /// </summary>
        public string[] GetAllCacheFiles()
        {
            if (!Directory.Exists(CacheFileShared.CacheFolder))
                return new string[0];
            return Directory.GetFiles(CacheFileShared.CacheFolder, "*.cache");
        }
    }
}
