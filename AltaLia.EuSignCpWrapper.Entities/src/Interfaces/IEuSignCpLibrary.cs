using AltaLia.EuSignCpWrapper.Entities.Models;
using System.Collections.Generic;

namespace AltaLia.EuSignCpWrapper.Entities.Interfaces
{
    /// <summary>
    /// EuSignLib sanity wrapper
    /// </summary>
    /// <remarks>Implements <see cref="IDigitalSignaturer"/></remarks>
    public interface IEuSignCpLibrary : IDigitalSignaturer
    {
        /// <summary>
        /// This function retrieves the list of supported key devices.
        /// </summary>
        List<KeyProvider> GetKeyProviders();

        /// <summary>
        /// This function reads your private key.
        /// </summary>
        /// <param name="filePath">Path to private key file</param>
        /// <param name="password">Password to private key</param>
        /// <param name="cas">Certific Authoirities</param>
        PrivateKeyInfo ReadPrivateKey(string filePath, string password, CASettings cas);

        /// <summary>
        /// This function reads your private key.
        /// </summary>
        /// <param name="rawBytes">Private key bytes</param>
        /// <param name="password">Password to private key</param>
        /// <param name="cas">Certific Authoirities</param>
        PrivateKeyInfo ReadPrivateKey(byte[] rawBytes, string password, CASettings cas);

        /// <inheritdoc cref="ReadPrivateKey(int, int, string, string, CASettings)"/>
        PrivateKeyInfo ReadPrivateKey(string typeName, string deviceName, string password, CASettings cas);

        /// <summary>
        /// This function reads your private key.
        /// </summary>
        /// <param name="type">Index of type of key device</param>
        /// <param name="device">Index of key device</param>
        /// <param name="deviceName">Name of key device</param>
        /// <param name="password">Password of private key</param>
        /// <param name="cas">Certific Authorities</param>
        PrivateKeyInfo ReadPrivateKey(int type, int device, string deviceName, string password, CASettings cas);

        /// <summary>
        /// This function switchs the library mode(online/offline).
        /// </summary>
        /// <param name="isEnabled">Enable/disable the offline mode</param>
        void SetOffline(bool isEnabled = true);

        /// <summary>
        /// This function resets private key owner data.
        /// </summary>
        /// <remarks>Use the <see cref="ReadPrivateKey(int, int, string, string, CASettings)"/> function to load new private key.</remarks>
        void UnloadPrivateKey();

        /// <summary>
        /// This function unloads the EUSignCP library from memory.
        /// </summary>
        void UnloadLibrary();

        #region TaxReport 

        /// <summary>
        /// This function creates the tax report.
        /// </summary>
        /// <param name="senderEMail">E-Mail of sender</param>
        /// <param name="recipientCertificate">Certificate of recipient</param>
        /// <returns>Out: Bytes of tax report</returns>
        byte[] ProtectTaxReport(string senderEMail, byte[] recipientCertificate, string reportName, byte[] report);

        /// <summary>
        /// This function unprotect the tax receipt.
        /// </summary>
        /// <returns>Out: Tax receipt</returns>
        TransportContainer UnProtectTaxReceipt(byte[] receiptString);

        #endregion
    }
}
