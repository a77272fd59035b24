/*
 * Flags enum, so values combine: DateInvalid | LicenceUpdateRequired equals 6.
 */
namespace AltaLia.EReceipt.SharedModels.Enums;

[Flags]
public enum CertificateStatus
{
    Ok = 1,
    DateInvalid = 2,
    LicenceUpdateRequired = 4
}
