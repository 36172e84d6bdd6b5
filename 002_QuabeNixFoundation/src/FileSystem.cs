using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace QuabeNix.Foundation
{
    /// <summary>File and path helpers. The Try* path helpers split on both \ and /, so Windows paths work on any platform.</summary>
    public static class FileSystem
    {
        private static readonly char[] Separators = { '\\', '/' };
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars().Union("\\/:*?\"<>|").ToArray();

        public static string CombinePath(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public static void CreateFullDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>True when the file has this extension (given with or without the dot), ignoring case.</summary>
        public static bool HasExtension(string fileName, string extension)
        {
            return TryGetExtension(fileName).TrimStart('.').EqualsIgnoreCase(Types.MakeString(extension).TrimStart('.'));
        }

        /// <summary>The name with each character that is invalid in a file name replaced by '_'.</summary>
        public static string MakeSafeFileName(string name)
        {
            return new string(Types.MakeString(name).Select(c => InvalidFileNameChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>The part after the last separator; "" for null.</summary>
        public static string TryGetFileName(this string path)
        {
            path = Types.MakeString(path);
            return path.Substring(path.LastIndexOfAny(Separators) + 1);
        }

        /// <summary>The part before the last separator (keeping it for a root such as C:\); "" when there is none.</summary>
        public static string TryGetDirectoryName(this string path)
        {
            path = Types.MakeString(path);
            var index = path.LastIndexOfAny(Separators);
            if (index < 0)
                return "";
            var isRoot = index == 0 || path[index - 1] == ':' || path.Substring(0, index).All(c => Separators.Contains(c));
            return path.Substring(0, isRoot ? index + 1 : index);
        }

        /// <summary>The extension of the file name, including the dot; "" when there is none.</summary>
        public static string TryGetExtension(this string path)
        {
            var fileName = TryGetFileName(path);
            var index = fileName.LastIndexOf('.');
            return index < 0 || index == fileName.Length - 1 ? "" : fileName.Substring(index);
        }

        /// <summary>
        /// Copies the file in blocks, pausing after each so that copying takes about throttledPercent of the time
        /// (1 to 99; other values copy at full speed). progress(copied, total) is called after each block;
        /// when it returns false the copy stops, the partial file is deleted and OperationCanceledException is thrown.
        /// </summary>
        public static void ThrottledFileCopy(string source, string destination, int throttledPercent, Func<long, long, bool> progress)
        {
            var buffer = new byte[64 * 1024];
            var aborted = false;

            using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var output = new FileStream(destination, FileMode.Create, FileAccess.Write))
            {
                var total = input.Length;
                long copied = 0;
                int count;
                var watch = new Stopwatch();

                while (!aborted && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    watch.Restart();
                    output.Write(buffer, 0, count);
                    copied += count;
                    aborted = progress != null && !progress(copied, total);

                    if (!aborted && throttledPercent > 0 && throttledPercent < 100)
                        Thread.Sleep(TimeSpan.FromTicks(watch.Elapsed.Ticks * (100 - throttledPercent) / throttledPercent));
                }
            }

            if (aborted)
            {
                File.Delete(destination);
                throw new OperationCanceledException("Copy of " + source + " was aborted.");
            }
        }
    }
}
