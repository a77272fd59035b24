/*
 * Reports which of four operating systems the process runs on, checking Windows, Linux, OSX and
 * FreeBSD in that order and returning the first match.
 */
using System;
using System.Runtime.InteropServices;

namespace AltaLia.EReceipt.Utils
{
    public static class PlatformExtensions
    {
        /// <summary>
        /// The operating system this process runs on.
        /// </summary>
        public static OSPlatform GetOperatingSystem()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return OSPlatform.Windows;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return OSPlatform.Linux;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return OSPlatform.OSX;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD))
                return OSPlatform.FreeBSD;

            // Any other platform throws, with the runtime's OS description as the message.
            throw new PlatformNotSupportedException(RuntimeInformation.OSDescription);
        }
    }
}
