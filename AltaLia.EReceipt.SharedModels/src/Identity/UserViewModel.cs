/*
 * A flat read model of a user: id, names, role, tokens, certificate, TIN and label, flags for
 * active, open shift and manual offline, tax symbols, company, and optional instance id, validity
 * date and default fiscal number.
 */
using AltaLia.Prro.Core.Models;
using System;
using System.Collections.Generic;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserViewModel
    {
        public Guid Id { get; set; }
        public long? InstanceId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RoleName { get; set; }
        public string JWTToken { get; set; }
        public string RefreshToken { get; set; }
        public string CertificateId { get; set; }
        public string TIN { get; set; }
        public bool IsActive { get; set; }
        public bool IsShiftOpen { get; set; }
        public string TinName { get; set; }
        public List<TaxDefinition> TaxSymbols { get; set; }
        public bool IsManualOffline { get; set; }
        public string CompanyId { get; set; }
        /// <summary>
        /// A null ValidTo or InstanceId means no value was set, which is distinct from a default
        /// date or 0.
        /// </summary>
        public DateTime? ValidTo { get; set; }
        public long? DefaultFiscalNumber { get; set; }
    }
}
