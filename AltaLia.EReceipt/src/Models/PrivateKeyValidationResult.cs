/*
 * Carries the outcome of checking a private key, with its status, validity window, key entity and
 * key and certificate info. It turns a failed status into a single error entry worded for the
 * user.
 */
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

    /// <summary>
    /// Stores the entity and returns the same instance so the call can be chained. Status is not
    /// touched here, so it must be set separately to read as valid.
    /// </summary>
    public PrivateKeyValidationResult Valid(PrivateKeyEntity privateKeyEntity)
    {
        PrivateKeyEntity = privateKeyEntity;
        return this;
    }

    /// <summary>
    /// The failed status as an error key with its message for the user; none when the key is valid.
    /// </summary>
    public Dictionary<string, string> PassValidationErrorsToString()
    {
        // Any status not listed here, including values added to the enum later, falls to the
        // default arm and gets the generic "error reading the certificate, try again" text.
        var message = Status switch
        {
            CertificateValidationTypes.ValidationStatus.IsValid => null,
            CertificateValidationTypes.ValidationStatus.IsInvalidPassword => "Невірний пароль або файл ключа",
            CertificateValidationTypes.ValidationStatus.IsDigitalSignatureRoleMissed => "Не знайдено сертифікат підпису для ключа",
            CertificateValidationTypes.ValidationStatus.IsExpiredOrNotStarted => "Сертифікат не чинний на поточну дату",
            CertificateValidationTypes.ValidationStatus.BusinessUnitsMissed => "Господарських одиниць не знайдено",
            CertificateValidationTypes.ValidationStatus.IncorrectBossIdentifier => "Ключ належить іншій компанії",
            CertificateValidationTypes.ValidationStatus.CompanyNotExists => "Компанію не знайдено",
            CertificateValidationTypes.ValidationStatus.PrivateKeyAlreadyExist => "Ключ вже додано",
            _ => "Помилка під час читання сертифікату спробуйте ще раз"
        };

        // IsValid gives an empty dictionary rather than null, so callers can count or merge the
        // result without a null check. Any other status gives one entry keyed by the enum name,
        // e.g. PrivateKeyAlreadyExist maps to the "key already added" text.
        return message == null ? new() : new() { [Status.ToString()] = message };
    }
}
