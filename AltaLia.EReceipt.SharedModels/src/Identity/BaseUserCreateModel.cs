/*
 * Validated fields for creating a user: first name, last name, a password and its confirmation.
 * Field labels and error texts are looked up by key in resource classes.
 */
using AltaLia.EReceipt.SharedModels.ModelResources;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class BaseUserCreateModel
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only input. StringLength then allows 3 to 30
        /// characters, so "Al" fails and "Ann" passes.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.FirstName), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string FirstName { get; set; }

        [Display(Name = nameof(DisplayNameResource.LastName), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string LastName { get; set; }

        /// <summary>
        /// Password has no length rule of its own. Its length is still bounded through
        /// ConfirmPassword, which must equal it and be 8 to 30 characters, so a 5-character
        /// password fails on the confirm field.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.Password), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Compare checks exact, case-sensitive equality with Password, so "Secret123" against
        /// "secret123" fails with the mismatch message.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.ConfirmPassword), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(30, MinimumLength = 8, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin8Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [Compare(nameof(Password), ErrorMessageResourceName = nameof(ErrorMessageResource.PasswordConfirmMisMatch), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }
    }
}
