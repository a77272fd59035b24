/*
 * Adds the private key and the certificate, as uploaded form files, to the shared creation fields.
 */
using Microsoft.AspNetCore.Http;

namespace AltaLia.EReceipt.SharedModels.Certificates.Create;

public class CertificateCreateModel : CertificateCreateBaseModel
{
    public IFormFile PrivatePart { get; set; } = null!;
    public IFormFile CertificatePart { get; set; } = null!;
}
