/*
 * Login input: a user name of 3 to 50 characters, a password of at least 5, and an optional fiscal
 * number.
 */
using AltaLia.EReceipt.SharedModels.ModelResources;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserLoginModel
    {
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [MinLength(3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [MaxLength(50)]
        public string UserName { get; set; }
        /// <summary>
        /// MinLength counts characters, so "1234" fails and "12345" passes. No upper limit is set.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [MinLength(5, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin5Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string Password { get; set; }

        /// <summary>
        /// Nullable, so leaving it out gives null rather than 0.
        /// </summary>
        public long? PrroFiscalNumber { get; set; }
    }
}
