/*
 * A flat record with no validation rules: user name, names, password, TIN and a numeric
 * certificate id.
 */
namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserCreateShortModel
    {
        public string UserName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Password { get; set; }

        public string TIN { get; set; }

        public int CertificateId { get; set; }
    }
}
