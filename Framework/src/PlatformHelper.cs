using System;

namespace Framework
{
    public static class PlatformHelper
    {
        /// <summary>
        /// True on a 64-bit Windows, where the 32-bit program's HKLM\SOFTWARE keys live under
        /// Wow6432Node.
        /// </summary>
        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
