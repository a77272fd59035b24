/*
 * Login form input. The user name is only required, with no length bound, while the password needs
 * at least 5 characters.
 */
using AltaLia.EReceipt.SharedModels.ModelResources;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserUILoginModel
    {
        /// <summary>
        /// Unlike the other login model, any non-blank user name passes, even one that is a single
        /// character long.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string UserName { get; set; }
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [MinLength(5, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin5Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string Password { get; set; }
    }
}
