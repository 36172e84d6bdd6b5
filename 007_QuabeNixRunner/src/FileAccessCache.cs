/*
 * Keeps files copied to a remote access location so that a later copy of the same local file is
 * done by moving a parked copy rather than copying again. CopyFile either does a throttled copy
 * and records a new GUID, or moves the parked file back into place. Clear parks every placed copy
 * in the cache directory under its GUID's name. CachedFiles maps each local path to its GUID for
 * the object's lifetime. CopiedFiles holds only the GUIDs whose files sit at an access path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using QuabeNix.Foundation;

namespace QuabeNix.Runner
{
    internal class FileAccessCache
    {
        public FileAccessCache(string remoteCachePath)
        {
            if (Log.Current.IsTraceEnabled) Log.Current.Trace(MethodInfo.GetCurrentMethod());

            RemoteCachePath = remoteCachePath;
            CachedFiles = new Dictionary<string, Guid>();
            CopiedFiles = new Dictionary<Guid, string>();
        }

        private Dictionary<string, Guid> CachedFiles { get; set; }
        private Dictionary<Guid, string> CopiedFiles { get; set; }
        private string RemoteCachePath { get; set; }

        public void Clear()
        {
            if (Log.Current.IsTraceEnabled) Log.Current.Trace(MethodInfo.GetCurrentMethod());

            if (!Directory.Exists(RemoteCachePath))
                FileSystem.CreateFullDirectory(RemoteCachePath);

            // ToArray takes a snapshot of the keys because entries are removed inside the loop.
            foreach (Guid guid in CopiedFiles.Keys.ToArray())
            {
                File.Move(CopiedFiles[guid], Path.Combine(RemoteCachePath, guid.ToString()));
                CopiedFiles.Remove(guid);
            }
        }

        public void CopyFile(string localFilePath, string fileAccessPath, int throttledPercent, Func<long, long, bool> statusCallback)
        {
            if (Log.Current.IsTraceEnabled) Log.Current.Trace(MethodInfo.GetCurrentMethod());

            Guid guid;
            long size;
            if (CachedFiles.ContainsKey(localFilePath))
            {
                guid = CachedFiles[localFilePath];
                size = new FileInfo(localFilePath).Length;

                if (!CopiedFiles.ContainsKey(guid))
                {
                    var cachedFileAccessPath = Path.Combine(RemoteCachePath, guid.ToString());
                    File.Move(cachedFileAccessPath, fileAccessPath);
                    CopiedFiles[guid] = fileAccessPath;
                }
                // Nothing is transferred here, so the whole local file size is reported as both
                // done and total.
                statusCallback(size, size);
            }
            else
            {
                guid = Guid.NewGuid();
                FileSystem.ThrottledFileCopy(localFilePath, fileAccessPath, throttledPercent, statusCallback);
                CopiedFiles[guid] = fileAccessPath;
                CachedFiles[localFilePath] = guid;
            }
        }
    }
}
