/*
 * Carries a replacement registrar entry and the company it belongs to.
 */
using System;
using AltaLia.Prro.Documents.Interfaces;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class UpdateReceipt
    {
        public IRegistrarEntry RegistrarEntry { get; set; }

        public Guid CompanyId { get; set; }
    }
}
