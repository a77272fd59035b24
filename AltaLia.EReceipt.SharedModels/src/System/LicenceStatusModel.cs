/*
 * License status: validity and trial flags, the checkout limit, an expiry date and the company
 * identifier.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.System
{
    public class LicenceStatusModel
    {
        public bool IsValid { get; set; }

        public bool IsTrial { get; set; }

        public int CheckoutLimit { get; set; }

        public DateTime ValidTo { get; set; }

        public string CompanyIdentifier { get; set; }
    }
}
