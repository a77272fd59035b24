/*
 * Holds the certificate-creation fields that the upload model and the byte-array models derived
 * from it share.
 */
using AltaLia.EReceipt.SharedModels.ModelResources;
using AltaLia.Prro.Dto.Enums;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Certificates.Create;

public class CertificateCreateBaseModel
{
    public PrivateKeyType KeyType { get; set; }
    public string ProviderName { get; set; } = null!;
    public string? DeviceName { get; set; }
    /// <summary>
    /// СДРПОУ, если 0 то сертификат не юридического лица
    /// </summary>
    public int? CmpIndex { get; set; }

    /// <summary>
    /// Password is required and must be 3 to 30 characters long. Its validation messages and
    /// display label come from resource classes, and DataType.Password marks it for masked input.
    /// </summary>
    [Required(ErrorMessage = null, ErrorMessageResourceType = typeof(ErrorMessageResource),
        ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired))]
    [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols),
        ErrorMessageResourceType = typeof(ErrorMessageResource))]
    [DataType(DataType.Password)]
    [Display(Name = nameof(DisplayNameResource.Password), ResourceType = typeof(DisplayNameResource))]
    public string Password { get; set; } = null!;
}
