/*
 * Returns a client's numeric id, names, active flag, email and version string.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class ClientResponseModel
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsActive { get; set; }
        public string Email { get; set; }

        public string Version { get; set; }
    }
}
