/*
 * Validated fields for creating a user: user name, first and last name, and a password that must
 * match a pattern and be confirmed. Labels and error texts are looked up by key in resource
 * classes.
 */
using AltaLia.EReceipt.SharedModels.ModelResources;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserBaseCreateModel
    {
        /// <summary>
        /// User name, first name and last name each need non-blank input of 3 to 30 characters.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [Display(Name = nameof(DisplayNameResource.UserName), ResourceType = typeof(DisplayNameResource))]
        [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string UserName { get; set; }

        [Display(Name = nameof(DisplayNameResource.FirstName), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string FirstName { get; set; }

        [Display(Name = nameof(DisplayNameResource.LastName), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string LastName { get; set; }

        /// <summary>
        /// The pattern requires 8 to 30 ASCII letters or digits, with at least one digit.
        /// "abc12345" passes, "abcdefgh" fails for lacking a digit, and "abc-1234" fails on the
        /// hyphen.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.Password), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [RegularExpression("(?=.*\\d)^([a-zA-Z0-9]{8,30})$", ErrorMessageResourceName = nameof(ErrorMessageResource.PasswordMustMeetRequirements), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Must equal Password character for character. Its 8-to-30 length rule matches the
        /// pattern's bound, so once Compare passes, the length check can fail only when Password
        /// already fails the pattern.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.ConfirmPassword), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(30, MinimumLength = 8, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin8Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [Compare(nameof(Password), ErrorMessageResourceName = nameof(ErrorMessageResource.PasswordConfirmMisMatch), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }
    }
}
