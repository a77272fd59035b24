/*
 * License data deserialized from a decrypted token in LicenseService, which then fills
 * ConvertedDateTo itself.
 */
using System;
using System.Collections.Generic;

namespace AltaLia.License.Validator.Models
{
	public class LicenseDataModel
	{
		public int? ClientId { get; set; }

		public int CheckoutCount { get; set; }

		public string LicenseIdentifier { get; set; }

		public List<long> ActiveCheckouts { get; set; }

		public string Edrpou { get; set; }

		/// <summary>
		/// Unix timestamp
		/// </summary>
		public long DateTo { get; set; }

		/// <summary>
		/// Set by LicenseService from DateTo: null when DateTo is -1, otherwise that Unix second as
		/// a date.
		/// </summary>
		public DateTime? ConvertedDateTo { get; set; }

		public bool IsTrial { get; set; }
	}
}
