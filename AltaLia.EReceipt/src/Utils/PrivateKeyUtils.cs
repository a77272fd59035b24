/*
 * Opens a private key through the signing library, from raw bytes, a file path or a hardware
 * device, and lists the hardware key providers. Each call gets the library from
 * EuSignCpLibraryFactory.Create, and the key readers pass the CA that GetCa selects.
 */
using System.Collections.Generic;
using System.Linq;
using AltaLia.EuSignCpWrapper;
using AltaLia.EuSignCpWrapper.Entities.Models;

namespace AltaLia.EReceipt.Utils
{
    /// <summary>
    /// Reads a private key through the signing library; the CA is chosen by its index in the CA
    /// list (CmpIndex).
    /// </summary>
    public static class PrivateKeyUtils
    {
        public static PrivateKeyInfo GetPrivateKeyInfo(byte[] privateKey, string password, int? cmpIndex)
        {
            return EuSignCpLibraryFactory.Create().ReadPrivateKey(privateKey, password, GetCa(cmpIndex));
        }

        public static PrivateKeyInfo GetPrivateKeyInfo(string privateKeyPath, string password, int? cmpIndex)
        {
            return EuSignCpLibraryFactory.Create().ReadPrivateKey(privateKeyPath, password, GetCa(cmpIndex));
        }

        public static PrivateKeyInfo GetPrivateKeyInfo(string providerName, string deviceName, string password, int? cmpIndex)
        {
            return EuSignCpLibraryFactory.Create().ReadPrivateKey(providerName, deviceName, password, GetCa(cmpIndex));
        }

        public static List<KeyProvider> GetHardwareKeyProviders()
        {
            return EuSignCpLibraryFactory.Create().GetKeyProviders();
        }

        private static CASettings GetCa(int? cmpIndex)
        {
            // Picks the CA whose Index equals cmpIndex. An index with no match, or a missing CA
            // list, gives null, and that null is what ReadPrivateKey receives.
            return CAInformation.Instance.Cas?.FirstOrDefault(f => f.Index == cmpIndex);
        }
    }
}
