/*
 * Pairs an email address with a password hash.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class GetClientModel
    {
        public string Email { get; set; }

        public string PasswordHash { get; set; }
    }
}
