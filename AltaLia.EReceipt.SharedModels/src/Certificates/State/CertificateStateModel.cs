/*
 * Certificate state: an optional user id and full name, plus a ValidTo timestamp.
 */
namespace AltaLia.EReceipt.SharedModels.Certificates.State;

public class CertificateStateModel
{
    public Guid? UserId { get; set; }

    public string? FullName { get; set; }

    public DateTime ValidTo { get; set; }
}
