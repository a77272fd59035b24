/*
 * Edits an existing user: names, certificate serial, active flag, an optional new password with
 * confirmation, TIN, role, business units, tax symbols, default fiscal number and TIN label. It
 * can be filled from a UserViewModel through the second constructor, which copies the profile
 * fields and leaves both password fields null. Validation always checks the user name and names,
 * but checks password and TIN only when they are given.
 */
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.ModelResources;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Dto.BusinessUnit;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserUpdateModel
    {
        [Display(Name = nameof(DisplayNameResource.UserName), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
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

        [Display(Name = nameof(DisplayNameResource.CertificateId), ResourceType = typeof(DisplayNameResource))]
        public string PrivateKeySerialNumber { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// There is no Required here. A null password passes StringLength, so a blank field skips
        /// the length check, while a given value must be 8 to 30 characters.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.Password), ResourceType = typeof(DisplayNameResource))]
        [StringLength(30, MinimumLength = 8, ErrorMessageResourceName = nameof(ErrorMessageResource.MustHaveMin8Symbols), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Compare also passes when both passwords are null, and fails when only one of them is
        /// set.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.ConfirmPassword), ResourceType = typeof(DisplayNameResource))]
        [Compare(nameof(Password), ErrorMessageResourceName = nameof(ErrorMessageResource.PasswordConfirmMisMatch), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// MinLength(3) ignores null, so the TIN is optional, but "12" is rejected once it is
        /// supplied.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.TIN), ResourceType = typeof(DisplayNameResource))]
        [MinLength(3, ErrorMessageResourceName = nameof(ErrorMessageResource.EnterValidTIN), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string TIN { get; set; }

        public string Role { get; set; }

        public List<BusinessUnitEntity> BusinessUnitInformation { get; set; }

        public List<TaxDefinition> TaxSymbols { get; set; }

        public long? DefaultFiscalNumber { get; set; }

        public string TinName { get; set; }

        /// <summary>
        /// The parameterless constructor lets model binding create an empty instance.
        /// </summary>
        public UserUpdateModel()
        {

        }

        /// <summary>
        /// Copies fields from the view model. A null user throws a NullReferenceException on the
        /// first read. Role takes RoleName, and PrivateKeySerialNumber takes CertificateId.
        /// BusinessUnitInformation is not assigned here and stays null.
        /// </summary>
        public UserUpdateModel(UserViewModel user)
        {
            UserName = user.UserName;
            FirstName = user.FirstName;
            LastName = user.LastName;
            PrivateKeySerialNumber = user.CertificateId;
            TIN = user.TIN;
            IsActive = user.IsActive;
            // Assigns the same list instance as the view model, so changes through one are seen
            // through the other.
            TaxSymbols = user.TaxSymbols;
            Role = user.RoleName;
            TinName = user.TinName;
            DefaultFiscalNumber = user.DefaultFiscalNumber;
        }
    }
}
