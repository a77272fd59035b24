using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.Enums;

namespace AltaLia.Prro.Dto.PrivateKey;

/// <summary>
/// A stored signing key: a key file (Path) or a key on a hardware device, with its certificate
/// data and the business units its owner may work in.
/// </summary>
public class PrivateKeyEntity
{
    public string SerialNumber { get; set; }
    public string SubjectKeyId { get; set; }
    public string FullName { get; set; }
    public PrivateKeyType KeyType { get; set; }
    public string Path { get; set; }
    public string ProviderName { get; set; }
    public string DeviceName { get; set; }
    public string PasswordHash { get; set; }
    public int CertificateAuthorityId { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public List<BusinessUnitEntity> BusinessUnits { get; set; }
}
