using System;
using System.Diagnostics;
using System.IO;

namespace RedSupport1.Shared.LocalCache
{
    /// <summary>
    /// Appends events that could not be sent to this writer's own file in the cache folder
    /// </summary>
    public class CacheFileWriter
    {
        private string fileName;

        /// <summary>
        /// Writes one line, "uploadFailed,event", opening and closing the file each time
        /// </summary>
        public void Write(RedSupportEvent evt, bool uploadFailed)
        {
            lock (CacheFileShared.globalSync)
            {
                Directory.CreateDirectory(CacheFileShared.CacheFolder);
                if (fileName == null)
                    fileName = Path.Combine(CacheFileShared.CacheFolder, Process.GetCurrentProcess().Id + "-" + DateTime.Now.Ticks + ".cache");

                File.AppendAllText(fileName, uploadFailed + "," + evt.ToString() + Environment.NewLine);
            }
        }
    }
}
