/*
 * Keeps an in-memory table of decrypted licenses keyed by license issue value and answers
 * validity, status, data and checkout-limit queries against it. GetLicenseFromToken decrypts
 * tokens with AesCrypting and parses them into LicenseDataModel. ReloadLicenses loads tokens in
 * bulk and ReloadLicense loads them one at a time. SetLicenseConfigurations and ReloadLicenses
 * must run first, because the Configurations and Licenses properties throw until their fields are
 * set. Status checks reject expired trials. Unless the identifier type is Default, they also
 * reject licenses whose stored identifier differs from one derived from configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AltaLia.Crypting;
using AltaLia.License.Validator.Enums;
using AltaLia.License.Validator.Models;
using AltaLia.License.Validator.Utils;
using Newtonsoft.Json;

namespace AltaLia.License.Validator.Helpers
{
    public static class LicenseValidatorHelper
    {
        private static LicenseConfigurations _configuration;
        private static Dictionary<string, LicenseDataModel> _licenses;
        private const string _masterKey = "MASTER_KEY_PLACEHOLDER";
        
        public static LicenseConfigurations Configurations {
            get => _configuration ?? throw new Exception("Use set license configurations first");
            private set => _configuration = value;
        }

        public static Dictionary<string, LicenseDataModel> Licenses
        {
            get => _licenses ?? throw new Exception("Use reload licenses first");
            private set => _licenses = value;
        }

        public static void SetLicenseConfigurations(LicenseConfigurations configuration)
        {
            Configurations = configuration;
        }

        /// <summary>
        /// Reads the _licenses field directly rather than the Licenses property, so ReloadLicenses
        /// must already have run; a missing key returns InvalidLicense.
        /// </summary>
        public static LicenseValidationResult GetLicenseStatus(string licenseIssueValue)
        {
            if (!_licenses.TryGetValue(licenseIssueValue, out var license))
            {
                return LicenseValidationResult.InvalidLicense;
            }

            return GetLicenseStatus(license, licenseIssueValue);
        }

        /// <summary>
        /// The token is decrypted before the table changes, so a token that fails to decrypt or
        /// parse throws and leaves any existing entry in place; otherwise the entry is added or
        /// replaced and its status returned.
        /// </summary>
        public static LicenseValidationResult ReloadLicense(string licenseIssueValue, string token)
        {
            var hasKey = Licenses.TryGetValue(licenseIssueValue, out _);

            var licenseData = GetLicenseFromToken(token);

            if (!hasKey)
            {
                Licenses.Add(licenseIssueValue, licenseData);
            }
            else
            {
                Licenses[licenseIssueValue] = licenseData;
            }

            return GetLicenseStatus(licenseData, licenseIssueValue);
        }

        public static void ReloadLicenses(IEnumerable<LicenseEntityModel> licenseEntities)
        {
            // The table is replaced with an empty one before any token is read. An empty input
            // clears all licenses, and a token that throws part-way leaves only the entries
            // decoded before it.
            Licenses = new Dictionary<string, LicenseDataModel>();

            var licenseModels = licenseEntities.ToList();

            if (!licenseModels.Any())
            {
                return;
            }

            foreach (var licenseModel in licenseModels)
            {
                var licenseData = GetLicenseFromToken(licenseModel.Token);

                // Dictionary.Add throws ArgumentException if two entities share a
                // LicenseIssueValue.
                Licenses.Add(licenseModel.LicenseIssueValue, licenseData);
            }
        }

        public static LicenseDataModel GetLicenseData(string licenseIssueValue)
        {
            if (!Licenses.TryGetValue(licenseIssueValue, out var license))
            {
                return default;
            }

            return license;
        }

        /// <summary>
        /// A trial passes on its end date alone and a non-trial on its identifier alone, whereas
        /// GetLicenseStatus also checks the identifier for trials.
        /// </summary>
        public static bool IsValid(string licenseIssueValue)
        {
            if (!Licenses.TryGetValue(licenseIssueValue, out var license))
            {
                return false;
            }

            if (license == null)
            {
                return false;
            }

            if (IsTrial(license))
            {
                return ValidTo(license) > DateTime.UtcNow;
            }

            return IsValidLicenseIdentifier(license, licenseIssueValue);
        }

        /// <summary>
        /// Returns 0 for a missing or null license.
        /// </summary>
        public static int CheckoutLimit(string licenseIssueValue)
        {
            if (!Licenses.TryGetValue(licenseIssueValue, out var license))
            {
                return default;
            }

            return license?.CheckoutCount ?? 0;
        }

        /// <summary>
        /// Checks run in a fixed order: a null license is InvalidLicense, then an expired trial is
        /// DateExpired before any identifier check, so an expired trial with a wrong identifier
        /// reports DateExpired. A non-trial is never reported expired.
        /// </summary>
        private static LicenseValidationResult GetLicenseStatus(LicenseDataModel license, string licenseIssueValue)
        {
            if (license == null)
            {
                return LicenseValidationResult.InvalidLicense;
            }

            if (IsTrial(license) && ValidTo(license) < DateTime.UtcNow)
            {
                return LicenseValidationResult.DateExpired;
            }

            if (!IsValidLicenseIdentifier(license, licenseIssueValue))
            {
                return LicenseValidationResult.LicenseIdentifierInvalid;
            }

            return LicenseValidationResult.Valid;
        }

        private static bool IsTrial(LicenseDataModel? licenseData)
        {
            return licenseData?.IsTrial ?? false;
        }

        /// <summary>
        /// A license with no end date has a null ConvertedDateTo, so the current UTC time stands in
        /// for it.
        /// </summary>
        private static DateTime ValidTo(LicenseDataModel? licenseData)
        {
            return licenseData?.ConvertedDateTo ?? DateTime.UtcNow;
        }

        private static bool IsValidLicenseIdentifier(LicenseDataModel licenseData, string licenseIssueValue)
        {
            if (Configurations.LicenseIdentifierType == LicenseIdentifierType.Default)
            {
                return true;
            }

            var licenseIdentifier = GetLicenseIdentifier(licenseIssueValue);

            return licenseData.LicenseIdentifier.Equals(licenseIdentifier);
        }

        private static LicenseDataModel GetLicenseFromToken(string token)
        {
            // The second AesCrypting argument is SubArray(8, 8) of the Base64-decoded token, so a
            // token that is not valid Base64 makes Convert throw FormatException.
            var aesKey =  Convert.FromBase64String(token).SubArray(8,8);
            var crypting = new AesCrypting(Encoding.UTF8.GetBytes(_masterKey), aesKey);

            var licenseJson = crypting.Decrypt(token, Encoding.UTF8);
            var licenseData = JsonConvert.DeserializeObject<LicenseDataModel>(licenseJson);

            if (licenseData == null)
            {
                throw new Exception("Error deserialize licenseData");
            }

            // A DateTo of -1 means no end date and yields null. Any other value is read as Unix
            // seconds, so 0 gives the Unix epoch and 86400 one day later, as a DateTime of
            // unspecified kind holding UTC clock time.
            licenseData.ConvertedDateTo = licenseData.DateTo == -1
                ? default(DateTime?)
                : DateTimeOffset.FromUnixTimeSeconds(licenseData.DateTo).DateTime;

            return licenseData;
        }

        private static string GetLicenseIdentifier(string licenseIssueValue)
        {
            // When GenerateLicenseIdentifierByIssueValue is false, the issue value itself is the
            // identifier, whatever LicenseIdentifierType says.
            if (!Configurations.GenerateLicenseIdentifierByIssueValue)
            {
                return licenseIssueValue;
            }

            // String derives the identifier from the issue value, and HardwareId from the
            // configured device type regardless of the issue value; any other type, Mixed
            // included, yields null.
            var result = Configurations.LicenseIdentifierType switch
            {
                LicenseIdentifierType.String =>
                    Configurations.GenerateLicenseIdentifierByIssueValue
                        ? LicenseIdentifierUtils.GenerateLicenseIdentifierByString(licenseIssueValue)
                        : licenseIssueValue,

                LicenseIdentifierType.HardwareId =>
                    LicenseIdentifierUtils.GenerateLicenseIdentifierByDevice(_configuration.DeviceType),

                _ => null
            };

            return result;
        }
    }
}
