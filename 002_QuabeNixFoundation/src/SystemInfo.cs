using System;

namespace QuabeNix.Foundation
{
    public static class SystemInfo
    {
        /// <summary>True when this process runs as 64 bit.</summary>
        public static bool Is64Bit { get { return Environment.Is64BitProcess; } }
    }
}
