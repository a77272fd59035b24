/*
 * Adds a required user name of 3 to 30 characters to the base creation fields, so derived models
 * such as the cashier model inherit the whole validation set.
 */
using AltaLia.EReceipt.SharedModels.ModelResources;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class CreateUserModel : BaseUserCreateModel
    {
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [Display(Name = nameof(DisplayNameResource.UserName), ResourceType = typeof(DisplayNameResource))]
        [StringLength(30, MinimumLength = 3, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin3Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string UserName { get; set; }
    }
}
