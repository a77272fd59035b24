/*
 * Checks a company's licence by loading the token from its licence file into the validator library
 * under the company's EDRPOU code, then maps the library's result to the app's licence status.
 * LicenseInfo builds a status model from the same check plus the licence data the library keeps
 * for that code. UpdateLicenseFromServer fetches a token, saves it through LicenseService, and
 * rechecks it. GetLicenseDataFromFile loads a file under its own path as the key instead of an
 * EDRPOU code.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Enums;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Services.HttpService;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.License.Validator.Enums;
using AltaLia.License.Validator.Helpers;
using AltaLia.License.Validator.Models;

namespace AltaLia.EReceipt.Services
{
    /// <summary>
    /// The licence of a company is the token in the file license_{EDRPOU}.lic beside the binaries,
    /// issued for the company's hardware id (a hash of its EDRPOU code). The token is read and
    /// checked by the licence validator library; no file, or a token it cannot read, is no
    /// licence.
    /// </summary>
    public class LicenseValidator
    {
        private readonly CompaniesSqLiteStorage _companiesStorage;
        private readonly LicenseService _licenseService;
        private readonly LicenseHttpService _licenseHttpService;

        /// <summary>
        /// Runs once, before any instance is used. It sets string licence identifiers generated
        /// from the issue value and starts the library with no licences loaded.
        /// </summary>
        static LicenseValidator()
        {
            LicenseValidatorHelper.SetLicenseConfigurations(new LicenseConfigurations
            {
                LicenseIdentifierType = LicenseIdentifierType.String,
                GenerateLicenseIdentifierByIssueValue = true
            });
            LicenseValidatorHelper.ReloadLicenses(Array.Empty<LicenseEntityModel>());
        }

        public LicenseValidator(CompaniesSqLiteStorage companiesStorage, LicenseService licenseService, LicenseHttpService licenseHttpService)
        {
            _companiesStorage = companiesStorage;
            _licenseService = licenseService;
            _licenseHttpService = licenseHttpService;
        }

        /// <summary>
        /// An unknown company gives InvalidLicense. A known company's file is reloaded on each
        /// call, so a replaced file takes effect at once.
        /// </summary>
        public async Task<LicenseStatus> ValidateLicense(Guid companyId)
        {
            var company = await _companiesStorage.GetCompanyById(companyId);
            if (company == null)
                return LicenseStatus.InvalidLicense;

            // Only these three results have their own status; every other library result becomes
            // InvalidLicense. For example, DateExpired becomes DateExpared.
            return ReloadLicense(company.EDRPOU) switch
            {
                LicenseValidationResult.Valid => LicenseStatus.Valid,
                LicenseValidationResult.DateExpired => LicenseStatus.DateExpared,
                LicenseValidationResult.LicenseIdentifierInvalid => LicenseStatus.HardwareIdInvalid,
                _ => LicenseStatus.InvalidLicense
            };
        }

        public async Task<LicenceStatusModel> LicenseInfo(string companyId)
        {
            // Guid.Parse throws on an id that is not a GUID, before any lookup.
            var company = await _companiesStorage.GetCompanyById(Guid.Parse(companyId));
            // A null company is only dereferenced when this status is not InvalidLicense, and that
            // can only happen when the company was found.
            var status = company == null ? LicenseValidationResult.InvalidLicense : ReloadLicense(company.EDRPOU);
            // Licence data is read for every status except InvalidLicense, so an expired licence
            // still reports its trial flag, limit and end date. GetLicenseData finds it because
            // ReloadLicense has just loaded it under the same EDRPOU key.
            var license = status == LicenseValidationResult.InvalidLicense ? null : LicenseValidatorHelper.GetLicenseData(company.EDRPOU);

            // With no licence data the model shows not trial, a checkout limit of 0 and
            // DateTime.MaxValue as the end date.
            return new LicenceStatusModel
            {
                IsValid = status == LicenseValidationResult.Valid,
                IsTrial = license?.IsTrial ?? false,
                CheckoutLimit = license?.CheckoutCount ?? 0,
                ValidTo = license?.ConvertedDateTo ?? DateTime.MaxValue,
                CompanyIdentifier = company?.EDRPOU
            };
        }

        /// <summary>
        /// Reads a licence file of any name; null when there is no file.
        /// </summary>
        public LicenseData GetLicenseDataFromFile(string path)
        {
            if (!File.Exists(path))
                return null;

            // The path is also the key passed to GetLicenseData below, so this licence is kept
            // apart from those loaded under EDRPOU codes.
            LicenseValidatorHelper.ReloadLicense(path, File.ReadAllText(path));
            var license = LicenseValidatorHelper.GetLicenseData(path);

            return new LicenseData
            {
                CheckoutCount = license.CheckoutCount,
                HardwareId = license.LicenseIdentifier,
                DateTo = license.DateTo,
                ConvertedDateTo = license.ConvertedDateTo,
                IsTrial = license.IsTrial,
                EDRPOU = license.Edrpou,
                CompanyId = license.ClientId?.ToString()
            };
        }

        /// <summary>
        /// Asks the licence server for more checkouts for the company.
        /// </summary>
        public async Task<bool> CreateLicenseInvoice(LicenseForm license)
        {
            var company = await _companiesStorage.GetCompanyById(license.CompanyId);
            if (company == null)
                return false;

            // Delegates the request to LicenseService using the company's EDRPOU code.
            return await _licenseService.CreateLicenseInvoice(company.EDRPOU, license.CheckoutCount);
        }

        /// <summary>
        /// Takes the company's licence from the licence server and writes it to the company's
        /// licence file; false when the server gives no valid licence.
        /// </summary>
        public async Task<bool> UpdateLicenseFromServer(CompanyEntity company)
        {
            var response = await _licenseHttpService.GetLicenseByHardwareId(_licenseService.GetHardwareId(company.EDRPOU));
            // Testing tokens are accepted here as well as Valid ones.
            if (string.IsNullOrWhiteSpace(response?.Token) ||
                (response.Status != LicenseStatusType.Valid && response.Status != LicenseStatusType.Testing))
                return false;

            // The token is written before the recheck, so the file stays even when the recheck
            // then returns false.
            _licenseService.SaveLicense(response.Token, company.EDRPOU);
            return ReloadLicense(company.EDRPOU) == LicenseValidationResult.Valid;
        }

        private static LicenseValidationResult ReloadLicense(string edrpou)
        {
            // For example, EDRPOU 12345678 gives license_12345678.lic in the application's base
            // directory.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"license_{edrpou}.lic");
            if (!File.Exists(path))
                return LicenseValidationResult.InvalidLicense;

            try
            {
                // Any exception from reading the file or from the library becomes InvalidLicense.
                return LicenseValidatorHelper.ReloadLicense(edrpou, File.ReadAllText(path));
            }
            catch (Exception)
            {
                return LicenseValidationResult.InvalidLicense;
            }
        }
    }
}
