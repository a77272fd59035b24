/*
 * Same shape as InternalCertificateCreateModel, adding no members of its own.
 */
namespace AltaLia.EReceipt.SharedModels.Certificates.Create;

public class CertificateCreateSendModel : InternalCertificateCreateModel
{
}
