/*
 * Data holder for a license result: optional client id, checkout count, active checkout numbers,
 * status, Edrpou, end date and token.
 */
using System;
using System.Collections.Generic;

namespace AltaLia.License.SharedModels
{
    public class LicenseResponseModel
    {
        public int? ClientId { get; set; }
        public int CheckoutCount { get; set; }
        /// <summary>
        /// Null unless assigned; nothing here sets it to an empty list.
        /// </summary>
        public List<long> ActiveCheckouts { get; set; }
        /// <summary>
        /// Unset, this reads as Invalid, the enum's zero member.
        /// </summary>
        public LicenseStatusType LicenseStatus { get; set; }
        public string? Edrpou { get; set; }
        public DateTime? DateTo { get; set; }
        public string? Token { get; set; }
    }
}
