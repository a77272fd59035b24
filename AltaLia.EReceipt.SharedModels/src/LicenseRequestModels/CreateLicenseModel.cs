/*
 * Extends the license request with an EDRPOU and an optional end date.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class CreateLicenseModel : RequestLicenseModel
    {
        public string EDRPOU { get; set; }

        public DateTime? DateTo { get; set; }
    }
}
