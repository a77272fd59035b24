/*
 * Base view model carrying only an optional certificate serial number.
 */
namespace AltaLia.EReceipt.SharedModels.Certificates.View;

public class CertificateBaseViewModel
{
    public string? SerialNumber { get; set; }
}
