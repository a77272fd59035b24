/*
 * Extends user creation with cashier data: certificate serial, fiscal number, company, role,
 * business units, default fiscal number, tax symbols and a TIN label. The inherited rules for user
 * name, names and passwords apply as well.
 */
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.ModelResources;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Dto.BusinessUnit;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class CashierCreateModel : CreateUserModel
    {
        [Display(Name = nameof(DisplayNameResource.CertificateId), ResourceType = typeof(DisplayNameResource))]
        public string PrivateKeySerialNumber { get; set; }

        /// <summary>
        /// Range accepts 0 up to long.MaxValue, so any negative fiscal number gives the
        /// invalid-fiscal-number message.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.FiscalNumber), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [Range(0, long.MaxValue, ErrorMessageResourceName = nameof(ErrorMessageResource.EnterValidFiscalNumber), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public long FiscalNumber { get; set; }

        [Required]
        public Guid CompanyId { get; set; }
        [Required]
        public RoleType Role { get; set; }

        public List<BusinessUnitEntity> BusinessUnitInformation { get; set; }
        public long? DefaultFiscalNumber { get; set; }

        public List<TaxDefinition> TaxSymbols { get; set; }

        /// <summary>
        /// Starts with a preset label. Required and MinLength(1) both reject clearing it to an
        /// empty string.
        /// </summary>
        [Display(Name = nameof(DisplayNameResource.TinName), ResourceType = typeof(DisplayNameResource))]
        [Required(ErrorMessageResourceName = nameof(ErrorMessageResource.FieldIsRequired), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        [MinLength(1, ErrorMessageResourceName = nameof(ErrorMessageResource.EnterValidTIN), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string TinName { get; set; } = "ЄДРПОУ";
    }
}
