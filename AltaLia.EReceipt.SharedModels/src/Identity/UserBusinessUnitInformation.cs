/*
 * Describes a business unit by TIN and name, with its checkouts, each given a name and a fiscal
 * number.
 */
using System.Collections.Generic;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserBusinessUnitInformation
    {
        public string Tin { get; set; }
        public string Name { get; set; }
        public List<UserBusinessUnitCheckout> Checkouts { get; set; }

        /// <summary>
        /// The text form is just the TIN, as seen in lists or string interpolation. A null Tin
        /// gives null.
        /// </summary>
        public override string ToString()
        {
            return this.Tin;
        }
    }

    public class UserBusinessUnitCheckout
    {
        public string Name { get; set; }
        public long FiscalNumber { get; set; }
    }
}
