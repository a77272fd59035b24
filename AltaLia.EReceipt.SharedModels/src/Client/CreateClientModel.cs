/*
 * Adds a required, email-validated Email and an optional Version to the base user-creation fields.
 */
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.ModelResources;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Client;

public class CreateClientModel : BaseUserCreateModel
{
    /// <summary>
    /// Resource entries are named by plain strings here, so renaming them is not caught by the
    /// compiler and only fails when validation looks them up.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(ErrorMessageResource), ErrorMessageResourceName = "FieldIsRequired")]
    [Display(Name = "Email", ResourceType = typeof(DisplayNameResource))]
    [EmailAddress(ErrorMessageResourceType = typeof(ErrorMessageResource), ErrorMessageResourceName = "EnterValidEmail")]
    public string Email { get; set; } = null!;
    public string? Version { get; set; } = null;
}
