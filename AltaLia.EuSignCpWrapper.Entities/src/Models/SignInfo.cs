/*
 * Describes one signer found in a signature: the signer certificate's issuer, serial and subject
 * fields, plus when the signature was made. VerifyModel holds one of these, and TransportContainer
 * holds lists of them for signers and senders.
 */
using System;

namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class SignInfo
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

        /// <summary>
        /// Time is a non-nullable DateTime, so this flag tells whether it carries a real value;
        /// TimeStamp is a separate flag.
        /// </summary>
        public bool TimeAvail { get; set; }

        public bool TimeStamp { get; set; }

        public DateTime Time { get; set; }
    }
}
