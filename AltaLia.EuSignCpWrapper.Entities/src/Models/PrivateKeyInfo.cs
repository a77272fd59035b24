/*
 * Bundles the key owner's identity with the list of certificates that go with the loaded key.
 */
using System.Collections.Generic;

namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class PrivateKeyInfo
    {
        public CertificateOwner Owner { get; set; }

        public List<CertificateInfo> Certificates { get; set; }
    }
}
