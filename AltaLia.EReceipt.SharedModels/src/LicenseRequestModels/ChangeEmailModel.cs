/*
 * Pairs an email address with a numeric client id.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class ChangeEmailModel
    {
        public string Email { get; set; }
        public int ClientId { get; set; }
    }
}
