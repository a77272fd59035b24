using AltaLia.EuSignCpWrapper.Entities.Enums;
using AltaLia.EuSignCpWrapper.Entities.Models;

namespace AltaLia.EuSignCpWrapper.Entities.Interfaces
{
    /// <summary>
    /// A private key must be loaded before signing, and PrivateKeyInfo describes that key.
    /// </summary>
    public interface IDigitalSignaturer
    {
        /// <summary>
        /// Information about the loaded private key.
        /// </summary>
        PrivateKeyInfo PrivateKeyInfo { get; }

        /// <summary>
        /// This function signs the data.
        /// </summary>
        /// <param name="data">Data to sign</param>
        /// <param name="signContainer">Type of signature container</param>
        byte[] Sign(byte[] data, SignContainerType signContainer = SignContainerType.Binary);

        /// <summary>
        /// This function verifies the CMS CAdES data signature.
        /// </summary>
        /// <param name="sign">Signature in CMS CAdES format</param>
        /// <param name="data">Signed data</param>
        VerifyModel Verify(byte[] sign, byte[] data = null);
    }
}
