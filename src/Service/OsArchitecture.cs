/*
 * Tells whether the operating system, not the current process, is 64-bit.
 */
using System;

namespace SetupHelper.Service
{
    public static class OsArchitecture
    {
        public static bool Is64Bit => Environment.Is64BitOperatingSystem;
    }
}
