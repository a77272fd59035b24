/*
 * Client creation data: email, names, password hash, version, a flag for sending a confirmation
 * email, and an optional id that stays null unless given.
 */
using System;

namespace AltaLia.License.SharedModels
{
    public class CreateClientModel
    {
        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int? Id { get; set; }

        public string PasswordHash { get; set; }

        public bool IsNeedToSendConfirmationEmail { get; set; }

        public string Version { get; set; }
    }
}
