/*
 * Carries certificate-creation data with both key parts held as byte arrays instead of uploaded
 * files.
 */
namespace AltaLia.EReceipt.SharedModels.Certificates.Create;

public class InternalCertificateCreateModel : CertificateCreateBaseModel
{
    public byte[] PrivatePart { get; set; } = null!;
    public byte[] CertificatePart { get; set; } = null!;

    public InternalCertificateCreateModel()
    {

    }

    /// <summary>
    /// Copies all five base fields from baseModel and stores the two byte arrays as passed in, so
    /// the caller reads any uploads into bytes first.
    /// </summary>
    public InternalCertificateCreateModel(CertificateCreateBaseModel baseModel, byte[] privatePart, byte[] certificatePart)
    {
        PrivatePart = privatePart;
        CmpIndex = baseModel.CmpIndex;
        Password = baseModel.Password;
        CertificatePart = certificatePart;
        KeyType = baseModel.KeyType;
        DeviceName = baseModel.DeviceName;
        ProviderName = baseModel.ProviderName;
    }
}
