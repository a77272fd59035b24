/*
 * Bundles the values handed over together to start a registrar: a private key entity, a numeric
 * fiscal number, a company id, a list of tax definitions and the acting user.
 */
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Dto.PrivateKey;
using System.Collections.Generic;

namespace AltaLia.EReceipt.Models
{
    public class InternalProgramRegistrarInitParameters
    {
        public PrivateKeyEntity PrivateKey { get; set; }
        public long FiscalNumber { get; set; }
        public string CompanyId { get; set; }
        public List<TaxDefinition> TaxDefinition { get; set; }
        public AppIdentityUser User { get; set; }
    }
}
