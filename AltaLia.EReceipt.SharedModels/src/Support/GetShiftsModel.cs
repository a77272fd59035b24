/*
 * Requests shifts for a company, optionally for one fiscal number.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class GetShiftsModel
    {
        public long? FiscalNumber { get; set; }

        public Guid CompanyId { get; set; }
    }
}
