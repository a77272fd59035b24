/*
 * Holds the issuer, serial and subject name fields of a private key's owner, which PrivateKeyInfo
 * exposes as Owner. SignInfo repeats all eighteen of these properties with the same names and
 * types, and adds three time fields.
 */
namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class CertificateOwner
    {
        public bool Filled { get; set; }

        public string Issuer { get; set; }

        public string IssuerCN { get; set; }

        public string Serial { get; set; }

        public string Subject { get; set; }

        public string SubjCN { get; set; }

        public string SubjOrg { get; set; }

        public string SubjOrgUnit { get; set; }

        public string SubjTitle { get; set; }

        public string SubjState { get; set; }

        public string SubjLocality { get; set; }

        public string SubjFullName { get; set; }

        public string SubjAddress { get; set; }

        public string SubjPhone { get; set; }

        public string SubjEMail { get; set; }

        public string SubjDNS { get; set; }

        public string SubjEDRPOUCode { get; set; }

        public string SubjDRFOCode { get; set; }
    }
}
