/*
 * Holds validated recipient input, an optional name and a required email, checked by data
 * annotations whose error messages come from resource classes.
 */
using System.ComponentModel.DataAnnotations;
using AltaLia.EReceipt.SharedModels.ModelResources;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class RecipientAddress
    {
        /// <summary>
        /// The name must contain no digits and be 3 to 30 characters, so "Ivan" passes and "Ivan2"
        /// fails; a null name passes because neither attribute checks null.
        /// </summary>
        [RegularExpression(@"^[^0-9]+$", ErrorMessageResourceName = nameof(ErrorMessageResource.DoNotUseDigits), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [Display(Name = nameof(DisplayNameResource.UserName), ResourceType = typeof(DisplayNameResource))]
        public string UserName { get; set; }

        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [RegularExpression(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$", ErrorMessageResourceName = nameof(ErrorMessageResource.EnterValidEmail), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [StringLength(50, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3SymbolsMax50Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [Display(Name = nameof(DisplayNameResource.Email), ResourceType = typeof(DisplayNameResource))]
        public string Email { get; set; }
    }
}
