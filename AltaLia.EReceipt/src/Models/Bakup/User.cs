/*
 * Describes a user: a RoleType role, company ids, login name and password hash, a private key
 * entity id, names, tax definitions, a program registrar fiscal number, a manual-offline flag and
 * TinName.
 */
using System.Collections.Generic;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.Models.Bakup
{
    public class User
    {
        public int Id { get; set; }
        public RoleType Role { get; set; }
        public int CompanyId { get; set; }
        public int CompanyUserId { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
        public int PrivateKeyEntityId { get; set; }
        public bool IsActive { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until a list is assigned.
        /// </summary>
        public List<TaxDefinition> TaxDefinitions { get; set; }
        public long ProgramRegistrarFiscalNumber { get; set; }
        public bool IsManualOffline { get; set; }
        public string TinName { get; set; }
    }
}
