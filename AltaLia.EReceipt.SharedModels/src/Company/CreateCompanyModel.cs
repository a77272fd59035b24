using AltaLia.EReceipt.SharedModels.Certificates.Create;

namespace AltaLia.EReceipt.SharedModels.Company;

/// <summary>
/// Company creation form carrying the certificate as uploaded files.
/// </summary>
public class CreateCompanyModel : CertificateCreateModel
{
    /// <summary>
    /// Нужно ли сохранить сертификат на сервере
    /// </summary>
    public bool IsNeedToSaveCertificate { get; set; }

    public string? ContactInformation { get; set; }
}
