/*
 * Manages company records: lookups and renames go straight to the SQLite storage, while creation
 * reads the EDRPOU and company name from a private key, registers the company and a license on the
 * server through LicenseService, writes the license file and then stores the row and builds a
 * per-company database. Deletion shares one transaction object from UsersExtraService between user
 * deactivation and the row delete, so both commit or roll back together. IsDeleteCompanyEnabled is
 * a separate check that DeleteCompany does not call, so a caller that needs it must call it first.
 */
using AltaLia.EReceipt.DataAccess;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.Utils;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Dto.Enums;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace AltaLia.EReceipt.Services
{
    public class CompaniesService
    {
        private readonly CompaniesSqLiteStorage _storage;
        private readonly LicenseService _licenseService;
        private readonly PrivateKeysService _privateKeysService;
        private readonly UsersExtraService _usersExtraService;
        private readonly DatabaseEditor _databaseEditor;

        public CompaniesService(
            CompaniesSqLiteStorage storage,
            LicenseService licenseService,
            PrivateKeysService privateKeysService,
            UsersExtraService usersExtraService,
            DatabaseEditor databaseEditor)
        {
            _storage = storage;
            _licenseService = licenseService;
            _privateKeysService = privateKeysService;
            _usersExtraService = usersExtraService;
            _databaseEditor = databaseEditor;
        }

        public async Task<IEnumerable<CompanyEntity>> GetAllCompanies()
        {
            return await _storage.GetAll();
        }

        public async Task<CompanyEntity> GetCompanyById(Guid id)
        {
            return await _storage.GetCompanyById(id);
        }


        public async Task<CompanyEntity> GetCompanyByEdrpou(string edrpou)
        {
            return await _storage.GetCompanyByEdrpou(edrpou);
        }

        public async Task<bool> UpdateCompanyName(CompanyEntity company)
        {
            return await _storage.UpdateCompanyName(company);
        }

        /// <summary>
        /// Checks for a duplicate EDRPOU before any server call, so an existing company throws
        /// ArgumentException without contacting the server. A client id of 0 is treated as no
        /// administrator and also stops creation before anything is sent.
        /// </summary>
        public async Task<CompanyEntity> CreateCompanyAndLicense(PrivateKeyInfo privateKey, string companyContactInfo = null, DateTime? dateTo = null)
        {
            var edrpou = privateKey.GetEdrpouCode();
            var existedCompany = await GetCompanyByEdrpou(edrpou);
            if (existedCompany != null)
                throw new ArgumentException($"Компанія з ідентифікатором {edrpou} вже існує");

            var companyName = privateKey.GetCompanyName();
            var clientId = await _usersExtraService.GetClientId();

            if (clientId == 0)
                throw new ArgumentNullException("Неможливо створити компанію відсутній адміністратор");

            // LicenseService returns null both when server company creation fails and when no
            // license token comes back; the null-coalescing throw turns either case into an
            // exception.
            var license = await _licenseService.CreateCompanyAndLicense(companyName, edrpou, clientId, companyContactInfo, dateTo)
                ?? throw new Exception("Помилка під час доступу до сервера");

            // SaveLicense writes the token to disk while the entity is built, so the file exists
            // before the row is stored; its returned path becomes CompanyLicensePath.
            var companyEntity = new CompanyEntity()
            {
                EDRPOU = edrpou,
                Name = companyName,
                CompanyLicensePath = _licenseService.SaveLicense(license, edrpou),
            };

            await SaveCompany(companyEntity);

            return companyEntity;
        }

        /// <summary>
        /// Stores the row first and then creates a database named by company.Id as a string; if the
        /// database cannot be created, the row is deleted again so no company row is left without
        /// its database, and the exception is thrown after that cleanup.
        /// </summary>
        public async Task SaveCompany(CompanyEntity company)
        {
            var isCreated = await _storage.CreateCompany(company);
            if (!isCreated)
                throw new Exception("Помилка збереження компанії");

            isCreated = await _databaseEditor.CreateCompanyDatabase(company.Id.ToString());
            if (!isCreated)
            {
                await _storage.DeleteCompany(company.Id.ToString());
                throw new Exception("Помилка створення бази даних");
            }
        }

        /// <summary>
        /// Returns false at the first private key that cannot be deleted and true when every key
        /// passes, including when the company has no keys at all.
        /// </summary>
        public async Task<bool> IsDeleteCompanyEnabled(string companyId)
        {
            var privateKeys = await _privateKeysService.GetAll(companyId);
            foreach (var privateKey in privateKeys)
            {
                var isEnabled = await _privateKeysService.IsDeletePrivateKeyEnabled(privateKey, companyId);

                if (!isEnabled)
                    return false;
            }

            return true;
        }

        public async Task DeleteCompany(string id)
        {

            // The same transaction is passed to both calls below, so users are deactivated and the
            // company is deleted as one unit under ReadCommitted isolation; the using disposes it
            // after commit or rollback.
            using var transaction = _usersExtraService.Transaction(isolationLevel: IsolationLevel.ReadCommitted);

            try
            {

                await transaction.BeginTransaction();
                await _usersExtraService.DeactivateUsersByCompanyId(id, transaction);
                bool resultCompany = await _storage.DeleteCompany(id, transaction);
                // A false result from storage is turned into an exception so the catch rolls back
                // the user deactivation as well.
                if (!resultCompany)
                    throw new Exception($"Error delete company by id-{id}");
                await transaction.CommitTransaction();
            }
            catch (Exception)
            {
                await transaction.RollbackTransaction();
                // Bare throw rethrows the original exception after rollback, keeping its type and
                // stack.
                throw;
            }
        }
    }
}
