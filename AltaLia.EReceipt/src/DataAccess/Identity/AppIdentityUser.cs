/*
 * Describes an application user stored through ASP.NET Core Identity with Guid keys, adding fiscal
 * and company data, a role that maps to an upper-case role string, and shift and offline flags.
 * WithExtendedUserInfo lays a second record of the same user over this one, and IsCashierUser
 * treats the two cashier roles as one group.
 */
using Microsoft.AspNetCore.Identity;
using AltaLia.Prro.Core.Models;
using System;
using System.Collections.Generic;
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.DataAccess.Identity
{
    public class AppIdentityUser : IdentityUser<Guid>
    {
        public string PrivateKeySerialNumber { get; set; }
        /// <summary>
        /// Holds this fixed label until a value is assigned or WithExtendedUserInfo overwrites it.
        /// </summary>
        public string TinName { get; set; } = "ЄДРПОУ";
        public List<TaxDefinition> TaxDefinitions { get; set; }
        public RoleType Role { get; set; }
        /// <summary>
        /// Computed from Role on every read; any role value outside the five listed cases yields an
        /// empty string.
        /// </summary>
        public string RoleName => Role switch
        {
            RoleType.Admin => "ADMIN",
            RoleType.Support => "SUPORT",
            RoleType.Manager => "MANAGER",
            RoleType.ChiefCashier => "CHIEFCASHIER",
            RoleType.Cashier => "CASHIER",
            _ => string.Empty,
        };

        public bool IsActive { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public long? ProgramRegistrarFiscalNumber { get; set; }
        public bool IsShiftOpen { get; set; } = false;

        public Guid? CompanyId { get; set; }

        public int? ClientId { get; set; }

        public long? DefaultFiscalNumber { get; set; }

        public bool IsManualOffline { get; set; }

        /// <summary>
        /// Merges data from another user record: TinName, IsShiftOpen and IsManualOffline are always
        /// taken from the argument, while the other fields fill in only where this instance has null.
        /// </summary>
        public void WithExtendedUserInfo(AppIdentityUser user)
        {
            // With a null argument, TinName becomes null and both flags become false, while the
            // fill-in fields below keep their current values.
            this.TinName = user?.TinName;
            this.IsShiftOpen = user?.IsShiftOpen ?? false;
            this.IsManualOffline = user?.IsManualOffline ?? false;
            this.ProgramRegistrarFiscalNumber = this.ProgramRegistrarFiscalNumber ?? user?.ProgramRegistrarFiscalNumber;
            this.PrivateKeySerialNumber = this.PrivateKeySerialNumber ?? user?.PrivateKeySerialNumber;
            this.TaxDefinitions = this.TaxDefinitions ?? user?.TaxDefinitions;
            this.DefaultFiscalNumber = this.DefaultFiscalNumber ?? user?.DefaultFiscalNumber;
        }

        public bool IsCashierUser()
            => this.Role == RoleType.Cashier || this.Role == RoleType.ChiefCashier;
    }
}
