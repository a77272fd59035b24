using AltaLia.EReceipt.SharedModels.Certificates.Create;

namespace AltaLia.EReceipt.SharedModels.Company;

/// <summary>
/// Company creation payload carrying certificate bytes rather than uploaded files.
/// </summary>
public class CompanyCreateSendModel : CertificateCreateSendModel
{
    /// <summary>
    /// Нужно ли сохранить сертификат на сервере
    /// </summary>
    public bool IsNeedToSaveCertificate { get; set; }

    public string? ContactInformation { get; set; }
}
