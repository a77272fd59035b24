/*
 * Holds connection settings for one certificate authority: the issuer names it covers, its service
 * addresses and ports, and flags for direct access and for certificates carried inside the key.
 */
namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class CASettings
    {
        public int Index { get; set; }

        public string[] IssuerCNs { get; set; }

        public string Address { get; set; }

        public string OcspAccessPointAddress { get; set; }

        /// <summary>
        /// Ports are kept as strings, apart from the addresses they pair with.
        /// </summary>
        public string OcspAccessPointPort { get; set; }

        public string CmpAddress { get; set; }

        public string TspAddress { get; set; }

        public string TspAddressPort { get; set; }

        public bool DirectAccess { get; set; }

        public bool CertsInKey { get; set; }
    }
}
