using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Dto.PrivateKey;
using System;

namespace AltaLia.EReceipt.Models;

public class PrivateKeyValidationResult
{
    public CertificateValidationTypes.ValidationStatus Status { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public PrivateKeyEntity PrivateKeyEntity { get; set; }
    public PrivateKeyInfo PrivateKeyInfo { get; set; }
    public CertificateInfo CertificateInfo { get; set; }

    public PrivateKeyValidationResult Valid(PrivateKeyEntity privateKeyEntity)
    {
        PrivateKeyEntity = privateKeyEntity;
        return this;
    }
}
