using System.IO;

namespace RedSupport1.Shared.LocalCache
{
    /// <summary>
    /// What the current user may do with a file
    /// </summary>
    public class UserFileAccessRights
    {
        private readonly string path;

        public UserFileAccessRights(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// True when the file exists and is not read-only
        /// </summary>
        public bool canDelete()
        {
            return File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) == 0;
        }
    }
}
