/*
 * Nests the ValidationStatus enum, which reports a certificate check result: IsValid (0) or one of
 * eight other outcomes.
 */
namespace AltaLia.EReceipt.SharedModels.Certificates.Enums;

public class CertificateValidationTypes
{
    public enum ValidationStatus
    {
        IsValid,
        IsInvalidPassword,
        IsDigitalSignatureRoleMissed,
        IsExpiredOrNotStarted,
        BusinessUnitsMissed,
        IncorrectBossIdentifier,
        CompanyNotExists,
        UnexpectedException,
        PrivateKeyAlreadyExist
    }
}
