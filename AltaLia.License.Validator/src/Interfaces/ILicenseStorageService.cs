/*
 * Storage contract for license tokens: look one up by issue value, save or update a
 * LicenseEntityModel, and list all entries, which LicenseValidatorHelper.ReloadLicenses accepts
 * directly.
 */
using AltaLia.License.Validator.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AltaLia.License.Validator.Interfaces
{
    public interface ILicenseStorageService
    {
        public ValueTask<string> GetLicenseTokenByLicenseIssueValue(string identifier);

        public ValueTask SaveOrUpdateLicenseToken(LicenseEntityModel license);

        public ValueTask<IEnumerable<LicenseEntityModel>> GetAllLicenses();
    }
}
