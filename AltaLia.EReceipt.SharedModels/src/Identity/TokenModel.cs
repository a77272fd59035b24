/*
 * Holds an access token with its type, lifetime, refresh token and issue and expiry times, plus
 * the user's id, names, role and company.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class TokenModel
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        /// <summary>
        /// A plain integer lifetime, kept apart from the absolute Expires timestamp.
        /// </summary>
        public int ExpiresIn { get; set; }
        public string RefreshToken { get; set; }
        public string UserName { get; set; }
        public Guid Id { get; set; }
        public string Role { get; set; }
        public DateTime Issued { get; set; }
        public DateTime Expires { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyId { get; set; }
    }
}
