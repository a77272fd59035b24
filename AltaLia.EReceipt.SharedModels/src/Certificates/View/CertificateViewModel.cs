using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.Certificates.View;

public class CertificateViewModel : CertificateBaseViewModel
{
    /// <summary>
    /// ПІБ користувача супутнього сертифікату
    /// </summary>
    public string CertificateUserFullName { get; set; } = null!;

    /// <summary>
    /// Сертифікат дійсний з...
    /// </summary>
    public DateTime DateBegin { get; set; }

    /// <summary>
    /// Сертифікат дійсний до...
    /// </summary>
    public DateTime DateEnd { get; set; }

    /// <summary>
    /// ЄДРПОУ підприємства
    /// </summary>
    public string EDRPOU { get; set; } = null!;

    /// <summary>
    /// Company name shown with the certificate.
    /// </summary>
    public string CmpName { get; set; } = null!;

    /// <summary>
    /// Flags value, so several states can be set at once.
    /// </summary>
    public CertificateStatus CertificateStatus { get; set; }
}
