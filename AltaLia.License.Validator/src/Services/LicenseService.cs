/*
 * Keeps an in-memory map from license issue value to decoded license data and answers validity
 * questions from it. Licenses enter the map from local storage at construction, from a stored
 * token through ReloadLocalLicense, or from the server through ReloadLicenseFromServer, which also
 * persists verified tokens. GetLicenseFromToken Base64-decodes, AES-decrypts with a fixed key and
 * JSON-deserializes every token. Validity combines a trial end-date check with an optional
 * comparison of the stored identifier against one generated from the issue value or the device, as
 * the configuration selects.
 */
using AltaLia.License.SharedModels;
using AltaLia.License.Validator.Enums;
using AltaLia.License.Validator.Interfaces;
using AltaLia.License.Validator.Models;
using AltaLia.License.Validator.Utils;
using AltaLia.Crypting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.License.Validator.Services
{
    public class LicenseService : ILicenseService
    {
        private readonly ILicenseHttpClient _httpClient;
        private readonly LicenseConfigurations _configuration;
        private readonly ILicenseStorageService _licenseStorageService;

        /// <summary>
        /// Its UTF-8 bytes form the AES key passed to AesCrypting for every token decoded in
        /// GetLicenseFromToken.
        /// </summary>
        private const string _masterKey = "<MASTER_KEY>";

        /// <summary>
        /// Cache keyed by license issue value with the default case-sensitive string comparison; a
        /// stored null value counts as no license.
        /// </summary>
        private Dictionary<string, LicenseDataModel> _licenses;

        public LicenseService(ILicenseHttpClient httpClient,
            LicenseConfigurations configuration,
            ILicenseStorageService licenseStorageService)
        {
            _httpClient = httpClient;
            _configuration = configuration;
            _licenseStorageService = licenseStorageService;
			// ReloadLicenses assigns a new empty dictionary before its first await, so the cache
			// exists when the constructor returns even while the storage read is still in
			// progress.
			ReloadLicenses();
        }


        /// <summary>
        /// Checks run in order: missing license, then trial expiry, then identifier; a trial that
        /// fails the date check returns DateExpired before its identifier is checked.
        /// </summary>
        private LicenseValidationResult GetLicenseStatus(LicenseDataModel license, string licenseIssueValue)
        {
            // no found licenses
            if (license == null)
            {
                return LicenseValidationResult.InvalidLicense;
            }

            // check if license expired
            if (IsTrial(license) && (ValidTo(license) < DateTime.UtcNow))
            {
                return LicenseValidationResult.DateExpired;
            }

            if (!IsValidLicenseIdentifier(license, licenseIssueValue))
            {
                return LicenseValidationResult.LicenseIdentifierInvalid;
            }

            return LicenseValidationResult.Valid;
        }

		/// <summary>
		/// Reads only the cache and never contacts the server.
		/// </summary>
		public LicenseValidationResult GetLicenseStatus(string licenseIssueValue)
        {
			if (!_licenses.TryGetValue(licenseIssueValue , out var license))
			{
				return LicenseValidationResult.InvalidLicense;
			}

			return GetLicenseStatus(license, licenseIssueValue);
        }

		/// <summary>
		/// A call with one string argument binds to the synchronous overload; here the default true
		/// sends a license that IsValid rejects to the server and rechecks it, while one that
		/// IsValid accepts returns Valid without the finer result codes.
		/// </summary>
		public async Task<LicenseValidationResult> GetLicenseStatus(string licenseIssueValue, bool reloadIfNotExistLicense = true)
		{
			if(!reloadIfNotExistLicense)
			{
				return GetLicenseStatus(licenseIssueValue);
			}

			if (!IsValid(licenseIssueValue))
			{
				var load = await ReloadLicenseFromServer(licenseIssueValue);

				// Null means the server gave no body; a status other than verified still falls
				// through to the cache check, which reflects the earlier entry or InvalidLicense.
				if (load == null)
				{
					return LicenseValidationResult.InvalidLicense;
				}

				return GetLicenseStatus(licenseIssueValue);
			}

			return LicenseValidationResult.Valid;
		}

        /// <summary>
        /// Sends the checkout count for the configured issue type and returns the status the server
        /// reports, or null when the body deserializes to nothing.
        /// </summary>
        public async Task<LicenseStatusType?> GenerateLicenseInvoice(int checkoutCount, string licenseIssueValue)
		{
			var invoice = await  _httpClient.CreateLicenseInvoice(new LicenseInvoiceModel
			{
				LicenseIssueType = this._configuration.LicenseIssuedType,
				LicenseIssueValue = licenseIssueValue,
				CheckOutCount = checkoutCount
			});

			return invoice?.LicenseStatus;
		}


		public async Task<LicenseStatusType?> ReloadLicenseFromServer(string licenseIssueValue)
		{
			LicenseResponseModel licenseFromServer = await _httpClient.GetLicense(this._configuration.LicenseIssuedType, licenseIssueValue);

			if(licenseFromServer == null)
			{
				return null;
			}

			// Only Verified and TrialVerified change state; any other status is returned without
			// touching storage or the cache.
			if (licenseFromServer.LicenseStatus == LicenseStatusType.Verified
				|| licenseFromServer.LicenseStatus == LicenseStatusType.TrialVerified)
			{
				//Update local license info
				await _licenseStorageService.SaveOrUpdateLicenseToken(new LicenseEntityModel
				{
					LicenseIssueValue = licenseIssueValue,
					Token = licenseFromServer.Token
				});

				var license = GetLicenseFromToken(licenseFromServer.Token);

				// Both branches leave the new data under the key, replacing any earlier entry.
				if (_licenses.TryGetValue(licenseIssueValue, out var license1))
				{
					_licenses[licenseIssueValue] = license;
				}
				else
				{
					_licenses.Add(licenseIssueValue, license);
				}

            }
			return licenseFromServer.LicenseStatus;
        }

		/// <summary>
		/// Returns null when storage has no token for the value; otherwise it caches the decoded
		/// license and returns its full status.
		/// </summary>
		public async Task<LicenseValidationResult?> ReloadLocalLicense(string licenseIssueValue)
		{
            var token = await  _licenseStorageService.GetLicenseTokenByLicenseIssueValue(licenseIssueValue);

			if(token == null)
			{
				return null;
			}

			var license = GetLicenseFromToken(token);

            if (_licenses.TryGetValue(licenseIssueValue, out var license1))
            {
                _licenses[licenseIssueValue] = license;
            }
            else
            {
                _licenses.Add(licenseIssueValue, license);
            }

            return this.GetLicenseStatus(license, licenseIssueValue);
		}

		public LicenseDataModel GetLicenseData(string licenseIssueValue)
		{
			if(_licenses.TryGetValue(licenseIssueValue, out var license))
			{
				
				return license;
			}

			return null;
		}


		/// <summary>
		/// A trial is judged only on its end date, any other license only on its identifier; a
		/// trial with no end date gets UtcNow from ValidTo, which is not later than the UtcNow read
		/// after it, so it is rejected.
		/// </summary>
		public bool IsValid(string licenseIssueValue)
		{
            if (!_licenses.TryGetValue(licenseIssueValue, out var licenseData))
            {
                return false;
            }

            if (licenseData == null)
			{
				return false;
			}

            // check if license expired
            if (IsTrial(licenseData))
			{
				return ValidTo(licenseData) > DateTime.UtcNow;
			}

			// if license is not trial
			return IsValidLicenseIdentifier(licenseData, licenseIssueValue);
        }

        /// <summary>
        /// A missing key and a null entry both give 0.
        /// </summary>
        public int CheckoutLimit(string licenseIssueValue)
        {
			if(!_licenses.TryGetValue(licenseIssueValue, out var licenseData))
			{
				return 0;
			}

			return licenseData?.CheckoutCount ?? 0;
        }

        #region Helpers

        private bool IsTrial(LicenseDataModel licenseData)
        {
            return licenseData?.IsTrial ?? false;
        }

        private DateTime ValidTo(LicenseDataModel licenseData)
        {
            return licenseData?.ConvertedDateTo ?? DateTime.UtcNow;
        }

        private bool IsValidLicenseIdentifier(LicenseDataModel licenseData, string licenseIssueValue)
        {
            // Default skips the identifier comparison entirely.
            if (_configuration.LicenseIdentifierType == LicenseIdentifierType.Default)
            {
                return true;
            }

            var licenseIdentifier = this.GetLicenseIdentifier(licenseIssueValue);

            // String and HardwareId compare against a freshly generated value; any other type gets
            // null from GetLicenseIdentifier, so Equals returns false.
            return licenseData.LicenseIdentifier.Equals(licenseIdentifier);
        }

        private async Task ReloadLicenses()
        {
            _licenses = new Dictionary<string, LicenseDataModel>();
            var licenses = (await _licenseStorageService.GetAllLicenses()).ToList();

            if (!licenses.Any())
            {
                return;
            }

            foreach (var item in licenses)
            {
				var license = GetLicenseFromToken(item.Token);

				// Add throws if storage yields two entries with the same LicenseIssueValue, and a
				// token that fails to decode ends the load with that exception.
				_licenses.Add(item.LicenseIssueValue, license);
            }
        }

		private LicenseDataModel GetLicenseFromToken(string token)
        {
            // The decoded bytes are used only for the SubArray(8, 8) slice passed as AesCrypting's
            // second argument; Decrypt itself receives the original token string.
            var base64Decoded = Convert.FromBase64String(token);
            var arraySub = base64Decoded.SubArray(8, 8);
            var crypting = new AesCrypting(Encoding.UTF8.GetBytes(_masterKey), arraySub);
            var jsonString = crypting.Decrypt(token, Encoding.UTF8);
            var licenseData = JsonConvert.DeserializeObject<LicenseDataModel>(jsonString);

			if(licenseData == null)
            {
				// Thrown when deserialization yields no object.
				throw new Exception("Error deserialize licenseData");
            }

            // -1 marks a license with no end date; otherwise DateTo is Unix seconds, so 86400
            // becomes 1970-01-02 00:00 UTC.
            licenseData.ConvertedDateTo = licenseData.DateTo == -1L ? (DateTime?)null : DateTimeOffset.FromUnixTimeSeconds(licenseData.DateTo).DateTime;

            return licenseData;
        }

        /// <summary>
        /// Generate hardware id
        /// </summary>
        private string GetLicenseIdentifier(string licenseIssueValue)
        {
            // String derives the value from the issue value, while HardwareId uses only the
            // configured device type and ignores the issue value.
            switch (_configuration.LicenseIdentifierType)
            {
                case LicenseIdentifierType.String:
                    return LicenseIdentifierUtils.GenerateLicenseIdentifierByString(licenseIssueValue);
                case LicenseIdentifierType.HardwareId:
                    return LicenseIdentifierUtils.GenerateLicenseIdentifierByDevice(_configuration.DeviceType);
                default:
                    return null;
            }
        }

        #endregion
    }
}
