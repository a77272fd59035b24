/*
 * License request for a company, with a checkout count that defaults to one.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.System
{
    public class LicenseForm
    {
        public Guid CompanyId { get; set; }

        public int CheckoutCount { get; set; } = 1;
    }
}
