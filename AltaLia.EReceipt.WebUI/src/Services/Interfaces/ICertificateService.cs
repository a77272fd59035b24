/*
 * Contract for the certificates (keys): creating one, reading its business units, validating it,
 * listing, deleting and reloading them, and the CA and hardware key provider lists needed to add
 * one. UserCreateBase loads the list through GetAllCertificates and picks an entry by its
 * SerialNumber, the same key DeleteCertificate and ReloadPrivateKeyInformation take.
 */
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Dto.BusinessUnit;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса сертификатов (ключей)
    /// </summary>
    public interface ICertificateService
    {
        Task<bool> CreateCertificate(CertificateCreateSendModel createCertificateModel);
        Task<List<BusinessUnitEntity>> GetBusinessUnitsFromPrivateKey(CertificateCreateSendModel createCertificateModel);
        Task<CertificateValidationTypes.ValidationStatus> ValidateCertificate(CertificateCreateSendModel certificate);
        Task<List<CertificateViewModel>> GetAllCertificates();
        Task<bool> DeleteCertificate(string serialNumber);
        Task<List<CASettings>> GetCmpInfo();
        Task<List<KeyProvider>> GetHardwareKeyProviders();
        Task<bool> ReloadPrivateKeyInformation(string serialNumber);
    }
}
