/*
 * Builds the signing library object and caches key and certificate pairs after checking which OS
 * and runtime the process runs on. On Windows, Linux and macOS, under Mono or any other runtime,
 * each branch calls the same EUSignCP.Common.Ios.EuSignCpLibrary members. The one difference is
 * that Linux under Mono first stores the caller's load-library delegate. Any other OS throws
 * PlatformNotSupportedException.
 */
using AltaLia.EuSignCpWrapper.Entities.Interfaces;
using AltaLia.EuSignCpWrapper.Entities.Models;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AltaLia.EuSignCpWrapper
{
    public class EuSignCpLibraryFactory
    {
        /// <summary>
        /// Passes the key and certificate straight through and never reads CAInformation, so
        /// calling this does not trigger the embedded resource load.
        /// </summary>
        public static void SaveCertificate(byte[] privateKey, byte[] certificate)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                EUSignCP.Common.Ios.EuSignCpLibrary.SaveCertificateToCache(privateKey, certificate);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                if (IsMono())
                {
                    EUSignCP.Common.Ios.EuSignCpLibrary.SaveCertificateToCache(privateKey, certificate);
                }
                else
                {
                    EUSignCP.Common.Ios.EuSignCpLibrary.SaveCertificateToCache(privateKey, certificate);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                if (IsMono())
                {
                    EUSignCP.Common.Ios.EuSignCpLibrary.SaveCertificateToCache(privateKey, certificate);
                }
                else
                {
                    EUSignCP.Common.Ios.EuSignCpLibrary.SaveCertificateToCache(privateKey, certificate);
                }
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
        }

        /// <summary>
        /// The optional delegate is used only on Linux under Mono; every other branch ignores it.
        /// </summary>
        public static IEuSignCpLibrary Create(Action<string> androidSpecificLoadLibraryDelegate = null)
        {
            // The first read of Instance runs the resource scan; later calls get the same list and
            // array objects back, so every library created here is given those same references.
            var caSettings = CAInformation.Instance.Cas;

            var verifyCertificates = CAInformation.Instance.VerifyCertificates;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new EUSignCP.Common.Ios.EuSignCpLibrary(caSettings, verifyCertificates);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                if (IsMono())
                {
                    // Assigned to a static member before the library is constructed, so it is in
                    // place during construction; omitting the argument assigns null here.
                    EUSignCP.Android.AndroidSpecific.LoadLibraryDelegate = androidSpecificLoadLibraryDelegate;

                    return new EUSignCP.Common.Ios.EuSignCpLibrary(caSettings, verifyCertificates);
                }
                else
                {
                    return new EUSignCP.Common.Ios.EuSignCpLibrary(caSettings, verifyCertificates);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                if (IsMono())
                {
                    return new EUSignCP.Common.Ios.EuSignCpLibrary(caSettings, verifyCertificates);
                }
                else
                {
                    return new EUSignCP.Common.Ios.EuSignCpLibrary(caSettings, verifyCertificates);
                }
            }
            else
            {
                // Any OS other than the three checked above ends here, and no library object is
                // created.
                throw new PlatformNotSupportedException();
            }
        }

        private static bool IsMono()
        {
            // Lowercasing makes the match case-insensitive: a description beginning "Mono" becomes
            // "mono..." and returns true, while ".NET Core" or ".NET Framework" descriptions
            // return false.
            return RuntimeInformation.FrameworkDescription.ToLower().Contains("mono");
        }
    }
}
