/*
 * Asks for a registrar's state by fiscal number and user, with an optional company.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class GetPrroState
    {
        public string UserId { get; set; }

        public long FiscalNumberPrro { get; set; }

        public Guid? CompanyId { get; set; }
    }
}
