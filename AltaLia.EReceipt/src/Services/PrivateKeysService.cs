/*
 * Manages signing keys for a company: it reads and validates a key, fetches the key's business
 * units from the program registrar, and stores the key in SQLite storage, with file keys also
 * copied to disk. ReadAndSave is the main intake path: ReadAndValidate, then the business-unit
 * lookup and EDRPOU or business-unit matching, then the duplicate check, then
 * SavePrivateKeyAndReloadCheckOut, which writes the file and the database record. Storage is
 * scoped by the company id that SetCompanyId leaves on the shared instance, so each method sets it
 * before its storage calls. Reload, delete and listing methods work on keys already stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EReceipt.SharedModels.Certificates.State;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.Utils;
using AltaLia.EuSignCpWrapper;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Models.ServerResponse;
using AltaLia.Prro.Documents.Models.ServerResponse.AvailableBusinessUnits;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.PrroInfo;

namespace AltaLia.EReceipt.Services
{
    /// <summary>
    /// Key files are stored as &lt;BaseDirectory&gt;/PrivateKeys/&lt;serial&gt;/private.key.
    /// Hardware keys keep only their provider and device names, with an empty Path.
    /// </summary>
    public class PrivateKeysService
    {
        private const string PrivateKeyFileName = "private.key";
        private const string PrivateKeyFolderName = "PrivateKeys";

        /// <summary>
        /// Compared with CertificateInfo.KeyUsageType to pick the one certificate that
        /// GetCertificateByPrivateKey returns from a key's certificate list.
        /// </summary>
        private const int EuKeyUsageDigitalSignature = 3;

        private readonly string _rootFolder;
        /// <summary>
        /// The storage is shared by all methods, and so is the company id set on it. A call that
        /// sets a different company id changes the scope for every later call on this service.
        /// </summary>
        private readonly PrroSqLiteStorage _storage;
        private readonly IProgramRegistrar _programRegistrar;

        public PrivateKeysService(IPrroStorage storage, IProgramRegistrar programRegistrar)
        {
            // The constructor casts the injected IPrroStorage to PrroSqLiteStorage, so any other
            // implementation throws InvalidCastException here.
            _storage = (PrroSqLiteStorage) storage;
            _programRegistrar = programRegistrar;
            _rootFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PrivateKeyFolderName);
        }

        /// <summary>
        /// When certificate bytes come with the key, they are saved through the signing library
        /// first, and only then is the key opened. A file key is opened from its raw bytes; a
        /// hardware key is opened from its provider and device names. Both use the password and the
        /// CA index.
        /// </summary>
        public PrivateKeyInfo ReadPrivateKey(InternalCertificateCreateModel keyModel)
        {
            if (keyModel.CertificatePart != null &&
                keyModel.CertificatePart.Any())
            {
                EuSignCpLibraryFactory.SaveCertificate(keyModel.PrivatePart, keyModel.CertificatePart);
            }

            return IsFileKeyType(keyModel.KeyType)
                ? PrivateKeyUtils.GetPrivateKeyInfo(keyModel.PrivatePart, keyModel.Password, keyModel.CmpIndex)
                : PrivateKeyUtils.GetPrivateKeyInfo(keyModel.ProviderName, keyModel.DeviceName, keyModel.Password,
                    keyModel.CmpIndex);
        }

        /// <summary>
        /// Checks run in order, and the first failure decides the status. A null key info means the
        /// key could not be opened and maps to IsInvalidPassword. A missing signature certificate
        /// maps to IsDigitalSignatureRoleMissed. Otherwise the key's usage period is checked
        /// against local time.
        /// </summary>
        public PrivateKeyValidationResult ValidatePrivateKey(PrivateKeyInfo privateKeyInfo, CertificateInfo certificateInfo)
        {
            if (privateKeyInfo == null)
            {
                return new PrivateKeyValidationResult
                {
                    Status = CertificateValidationTypes.ValidationStatus.IsInvalidPassword
                };
            }

            if (certificateInfo == null)
            {
                return new PrivateKeyValidationResult
                {
                    Status = CertificateValidationTypes.ValidationStatus.IsDigitalSignatureRoleMissed
                };
            }

            var now = DateTime.Now;

            // The range is inclusive at both ends: a key whose PrivKeyBeginTime is tomorrow, or
            // whose PrivKeyEndTime was yesterday, is rejected, and the result still carries both
            // bounds for display.
            if (certificateInfo.PrivKeyBeginTime > now ||
                certificateInfo.PrivKeyEndTime < now)
            {
                return new PrivateKeyValidationResult
                {
                    Status = CertificateValidationTypes.ValidationStatus.IsExpiredOrNotStarted,
                    ValidFrom = certificateInfo.PrivKeyBeginTime,
                    ValidTo = certificateInfo.PrivKeyEndTime
                };
            }

            return new PrivateKeyValidationResult()
            {
                Status = CertificateValidationTypes.ValidationStatus.IsValid,
                ValidFrom = certificateInfo.PrivKeyBeginTime,
                ValidTo = certificateInfo.PrivKeyEndTime
            };
        }

        /// <summary>
        /// Always returns a result object with the key info and certificate attached, even when the
        /// status is a failure. Callers can then read the owner serial or certificate without a
        /// second read.
        /// </summary>
        public PrivateKeyValidationResult ReadAndValidate(InternalCertificateCreateModel keyModel)
        {
            var privateKeyInfo = ReadPrivateKey(keyModel);
            var certificateInfo = GetCertificateByPrivateKey(privateKeyInfo);
            var validationResult = ValidatePrivateKey(privateKeyInfo, certificateInfo);

            validationResult.PrivateKeyInfo = privateKeyInfo;
            validationResult.CertificateInfo = certificateInfo;

            return validationResult;
        }

        /// <summary>
        /// Resolves the signing library's cache folder for a stored key: file keys are hashed by
        /// their bytes on disk, hardware keys by device name.
        /// </summary>
        private string GeneratePrivateKeyCache(PrivateKeyEntity privateKeyEntity)
        {
            if (privateKeyEntity == null) throw new ArgumentNullException(nameof(privateKeyEntity));

            return IsFileKeyType(privateKeyEntity.KeyType)
                ? GenerateFileKeyCache(privateKeyEntity.Path)
                : GenerateHardwareKeyCache(privateKeyEntity.DeviceName);
        }

        /// <summary>
        /// Windows and Linux both call the library's GenerateCachePath. Any other OS throws
        /// PlatformNotSupportedException.
        /// </summary>
        private string GenerateHardwareKeyCache(string deviceName)
        {
            var os = PlatformExtensions.GetOperatingSystem();

            if (os == OSPlatform.Windows)
            {
                return EUSignCP.Common.Ios.EuSignCpLibrary.GenerateCachePath(deviceName);
            }

            if (os == OSPlatform.Linux)
            {
                return EUSignCP.Common.Ios.EuSignCpLibrary.GenerateCachePath(deviceName);
            }

            throw new PlatformNotSupportedException(os.ToString());
        }

        /// <summary>
        /// rawKey is a file path, not key bytes. The file is read in full before the cache path is
        /// computed, so a missing file throws here.
        /// </summary>
        private string GenerateFileKeyCache(string rawKey)
        {
            var rawKeyBytes = File.ReadAllBytes(rawKey);

            var os = PlatformExtensions.GetOperatingSystem();

            if (os == OSPlatform.Windows)
            {
                return EUSignCP.Common.Ios.EuSignCpLibrary.GenerateCachePath(rawKeyBytes);
            }

            if (os == OSPlatform.Linux)
            {
                return EUSignCP.Common.Ios.EuSignCpLibrary.GenerateCachePath(rawKeyBytes);
            }

            throw new PlatformNotSupportedException(os.ToString());
        }

        /// <summary>
        /// Deletes the cache folder and everything in it, so the next read reopens the key from
        /// scratch. If the folder does not exist, nothing happens.
        /// </summary>
        private void ClearPrivateKeyCache(PrivateKeyEntity privateKeyEntity)
        {
            var privateKey = GeneratePrivateKeyCache(privateKeyEntity);

            if (!Directory.Exists(privateKey)) return;

            Directory.Delete(privateKey, true);
        }

        public CertificateInfo GetCertificateByPrivateKey(PrivateKeyInfo privateKeyInfo)
        {
            // Returns null when no certificate has the signature usage value. It dereferences
            // privateKeyInfo.Certificates, so the key info must not be null.
            return privateKeyInfo.Certificates.FirstOrDefault(f => f.KeyUsageType == EuKeyUsageDigitalSignature);
        }

        /// <summary>
        /// The order matters: set the company scope, drop the cache, re-read the key and save its
        /// new validity, then refresh its business units from the server. The returned bool comes
        /// only from the business-unit step. Failures in the earlier steps surface as exceptions.
        /// </summary>
        public async Task<bool> ReloadPrivateKeyInformation(PrivateKeyEntity privateKeyEntity, string companyId)
        {
            _storage.SetCompanyId(companyId);

            ClearPrivateKeyCache(privateKeyEntity);
            await UpdatePrivateKeyInformation(privateKeyEntity, companyId);
            return await UpdateBusinessUnitsInformation(privateKeyEntity);
        }

        private async Task<bool> UpdateBusinessUnitsInformation(PrivateKeyEntity privateKeyEntity)
        {
            // Rebuilds a create model from the stored entity. A hardware key gets an empty
            // PrivatePart, and the stored PasswordHash is passed as the password.
            var serverBu = await GetBusinessUnitsFromPrivateKey(new InternalCertificateCreateModel
            {
                CmpIndex = privateKeyEntity.CertificateAuthorityId,
                Password = privateKeyEntity.PasswordHash,
                PrivatePart = IsFileKeyType(privateKeyEntity.KeyType)
                    ? File.ReadAllBytes(privateKeyEntity.Path)
                    : Array.Empty<byte>(),
                DeviceName = privateKeyEntity.DeviceName,
                KeyType = privateKeyEntity.KeyType,
                ProviderName = privateKeyEntity.ProviderName
            });

            if (serverBu?.BusinessUnits == null)
                throw new Exception("Бізнес одиниць для сертифіката не знайдено");

            var businessUnitsEntity = serverBu.BusinessUnits.Select(s => s.ToBusinessUnitEntity());

            // Each unit is upserted and linked to the key's serial number. The loop stops at the
            // first failed save and returns false, so units after it are not written.
            foreach (var businessUnitEntity in businessUnitsEntity)
            {
                var result =
                    await _storage.SaveOrUpdateBusinessUnit(businessUnitEntity, privateKeyEntity.SerialNumber);

                if (!result) return false;
            }

            return true;
        }

        private async Task UpdatePrivateKeyInformation(PrivateKeyEntity privateKeyEntity, string companyId)
        {
            // Validity is refreshed from the certificate's CertBeginTime and CertEndTime.
            // ValidatePrivateKey checks the PrivKey times instead.
            var info = IsFileKeyType(privateKeyEntity.KeyType)
                ? PrivateKeyUtils.GetPrivateKeyInfo(privateKeyEntity.Path, privateKeyEntity.PasswordHash,
                    privateKeyEntity.CertificateAuthorityId)
                : PrivateKeyUtils.GetPrivateKeyInfo(privateKeyEntity.ProviderName, privateKeyEntity.DeviceName,
                    privateKeyEntity.PasswordHash, privateKeyEntity.CertificateAuthorityId);

            var certificate = GetCertificateByPrivateKey(info);

            privateKeyEntity.ValidFrom = certificate.CertBeginTime;
            privateKeyEntity.ValidTo = certificate.CertEndTime;

            await SavePrivateKeyToDb(privateKeyEntity, companyId);
        }

        /// <summary>
        /// Returns an empty list rather than null when the server reports no business units.
        /// </summary>
        public async Task<List<BusinessUnitEntity>> GetBusinessUnitsEntityFromPrivateKey(
            InternalCertificateCreateModel certificateCreate)
        {
            var businessUnits = await GetBusinessUnitsFromPrivateKey(certificateCreate);

            return businessUnits?.BusinessUnits
                .Select(businessUnit => businessUnit.ToBusinessUnitEntity()).ToList() ?? new List<BusinessUnitEntity>();
        }

        /// <summary>
        /// Logs in to the program registrar with the supplied key and throws if the login fails.
        /// The session stays open after this call returns. A response whose BusinessUnits list is
        /// null is turned into null.
        /// </summary>
        public async Task<AvailableBusinessUnitsResponse> GetBusinessUnitsFromPrivateKey(InternalCertificateCreateModel certificateCreate)
        {
            var isLogged = ProgramRegistrarUtils.ProgramRegistrarLogin(certificateCreate, _programRegistrar);

            if (!isLogged) throw new Exception("Error read private key");

            var businessUnit = await _programRegistrar.GetBusinessUnitsFromServer();

            return businessUnit?.BusinessUnits == null ? null : businessUnit;
        }

        /// <summary>
        /// True when at least one of the company's stored business units has the same Entity value
        /// as one of the cashier's units. For example, if the cashier has units X and Y and the
        /// company has Y, the result is true. A null response or a company with no units gives
        /// false.
        /// </summary>
        private async Task<bool> CashierBusinessUnitIsValid(AvailableBusinessUnitsResponse cashierBusinessUnits,
            CompanyEntity company)
        {
            if (cashierBusinessUnits == null) return false;

            // The company scope must be set before reading the company's business units.
            _storage.SetCompanyId(company.Id.ToString());

            var companyBusinessUnits = await _storage.GetAllBusinessUnitsByCompanyWithoutPrroInfo();

            if (!companyBusinessUnits.Any()) return false;

            foreach (var businessUnit in companyBusinessUnits)
            {
                var res = cashierBusinessUnits.BusinessUnits?
                    .Any(s => s.ToBusinessUnitEntity().Entity == businessUnit.Entity) == true;
                if (res) return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the PrivateKeys root and the per-serial folder if needed. An existing
        /// private.key in that folder is overwritten.
        /// </summary>
        private async Task<string> SavePrivateKeyToFolder(byte[] privateKey, string serialNumber)
        {
            if (!Directory.Exists(_rootFolder))
                Directory.CreateDirectory(_rootFolder);

            if (!Directory.Exists(Path.Combine(_rootFolder, serialNumber)))
                Directory.CreateDirectory(Path.Combine(_rootFolder, serialNumber));

            var privateKeyPath = Path.Combine(_rootFolder, serialNumber, PrivateKeyFileName);
            await File.WriteAllBytesAsync(privateKeyPath, privateKey);

            return privateKeyPath;
        }

        /// <summary>
        /// File keys are written to disk before anything else. Hardware keys get an empty path. The
        /// program registrar login then runs again, and the server's units are attached to the
        /// entity before the database save.
        /// </summary>
        public async Task<PrivateKeyEntity> SavePrivateKeyAndReloadCheckOut(InternalCertificateCreateModel certificateCreate,
            PrivateKeyValidationResult validationResult, CompanyEntity company)
        {
            // key save to File
            var privateKeyPath = IsFileKeyType(certificateCreate.KeyType)
                ? await SavePrivateKeyToFolder(certificateCreate.PrivatePart, validationResult.PrivateKeyInfo.Owner.Serial)
                : string.Empty;

            var privateKeyEntity = ToPrivateKeyEntity(validationResult, certificateCreate, privateKeyPath);

            //get business units
            var isLogged = ProgramRegistrarUtils.ProgramRegistrarLogin(certificateCreate, _programRegistrar);
            if (!isLogged) throw new Exception("Login error");
            var serverBusinessUnits = await _programRegistrar.GetBusinessUnitsFromServer();
            // A response without units gives the entity an empty list, not null.
            privateKeyEntity.BusinessUnits = serverBusinessUnits.BusinessUnits?.Select(s => s.ToBusinessUnitEntity()).ToList()
                                             ?? new List<BusinessUnitEntity>();

            await SavePrivateKeyToDb(privateKeyEntity, company.Id.ToString());

            return privateKeyEntity;
        }

        /// <summary>
        /// CmpIndex is a nullable value, and .Value throws InvalidOperationException when it is
        /// unset. ValidFrom and ValidTo come from the certificate, and SerialNumber comes from the
        /// key owner.
        /// </summary>
        public PrivateKeyEntity ToPrivateKeyEntity(PrivateKeyValidationResult validationResult, CertificateCreateBaseModel baseModel, string privatePath)
        {
            var certificateInfo = validationResult.CertificateInfo;

            return new PrivateKeyEntity
            {
                CertificateAuthorityId = baseModel.CmpIndex.Value,
                Path = privatePath,
                PasswordHash = baseModel.Password,
                FullName = validationResult.PrivateKeyInfo.GetFullName(),
                ValidFrom = certificateInfo.CertBeginTime,
                ValidTo = certificateInfo.CertEndTime,
                SerialNumber = validationResult.PrivateKeyInfo.Owner.Serial,
                SubjectKeyId = validationResult.CertificateInfo.PublicKeyID,
                DeviceName = baseModel.DeviceName,
                ProviderName = baseModel.ProviderName,
                KeyType = baseModel.KeyType
            };
        }

        /// <summary>
        /// Throws when storage reports failure, so a returned entity always means the insert or
        /// update succeeded.
        /// </summary>
        public async Task<PrivateKeyEntity> SavePrivateKeyToDb(PrivateKeyEntity privateKeyEntity, string companyId)
        {
            _storage.SetCompanyId(companyId);

            var res = await _storage.InsertOrUpdatePrivateKey(privateKeyEntity);

            if (!res)
                throw new Exception("Save private key exception");

            return privateKeyEntity;
        }

        private bool IsFileKeyType(PrivateKeyType keyType)
        {
            return keyType == PrivateKeyType.File;
        }

        /// <summary>
        /// Compares the EDRPOU code read from the key with the company's EDRPOU using ordinal
        /// string equality.
        /// </summary>
        public bool IsPrivateKeyEdrpouEqualsCompanyEdrpou(PrivateKeyInfo privateKey, CompanyEntity company)
        {
            string privateKeyCode = privateKey.GetEdrpouCode();
            return company.EDRPOU == privateKeyCode;
        }

        public async Task<bool> IsExistPrivateKeyBySerialNumber(string serialNumber, string companyId)
        {
            _storage.SetCompanyId(companyId);

            var res = await _storage.IsExistPrivateKeyBySerialNumber(serialNumber);
            
            return res;
        }

        /// <summary>
        /// Each check that fails returns early with its own status. The key is saved only when it
        /// is valid, has business units, belongs to the company either by EDRPOU or by a shared
        /// business unit, and is not already stored.
        /// </summary>
        public async Task<PrivateKeyValidationResult> ReadAndSave(InternalCertificateCreateModel keyModel, CompanyEntity currentCompany)
        {
            var validationResult = ReadAndValidate(keyModel);
            
            if (validationResult.Status != CertificateValidationTypes.ValidationStatus.IsValid)
                return validationResult;
            
            var privateKeyInfo = validationResult.PrivateKeyInfo;
            
            var businessUnits = await GetBusinessUnitsFromPrivateKey(keyModel);
            
            // This returns a new result without the key or certificate info attached. The other
            // early returns in this method keep the info.
            if (businessUnits == null || !businessUnits.BusinessUnits.Any())
                return new PrivateKeyValidationResult
                {
                    Status = CertificateValidationTypes.ValidationStatus.BusinessUnitsMissed
                };
            
            // If the key's EDRPOU matches the company's, the business-unit check is skipped.
            // Otherwise the key counts as a cashier key and must share a business unit with the
            // company.
            bool isNeedToValidateBussinessUnits = !IsPrivateKeyEdrpouEqualsCompanyEdrpou(validationResult.PrivateKeyInfo, currentCompany);
            
            if (isNeedToValidateBussinessUnits)
            {
                validationResult.Status = CertificateValidationTypes.ValidationStatus.IsValid;
                
                var validateBusinessUnitsResult = await CashierBusinessUnitIsValid(businessUnits, currentCompany);
                
                if (!validateBusinessUnitsResult)
                {
                    validationResult.Status = CertificateValidationTypes.ValidationStatus.IncorrectBossIdentifier;
                    return validationResult;
                }
            }

            _storage.SetCompanyId(currentCompany.Id.ToString());
            // Keys are matched by owner serial within the current company, so the same key can be
            // stored once per company.
            bool isExistPrivateKey = await IsExistPrivateKeyBySerialNumber(privateKeyInfo.Owner.Serial, currentCompany.Id.ToString());

            if (isExistPrivateKey)
            {
                validationResult.Status = CertificateValidationTypes.ValidationStatus.PrivateKeyAlreadyExist;
                return validationResult;
            }

            var privateKeyEntity = await SavePrivateKeyAndReloadCheckOut(keyModel, validationResult, currentCompany);

            // Valid is given the saved entity to build the success result.
            return validationResult.Valid(privateKeyEntity);
        }

        /// <summary>
        /// An expired key can always be deleted, and no server call is made. Otherwise deletion is
        /// blocked by an exception while any PRRO of the company has an open offline session. The
        /// registrar session is logged out both before that exception and on success.
        /// </summary>
        public async Task<bool> IsDeletePrivateKeyEnabled(PrivateKeyEntity privateKey, string companyId)
        {
            if (privateKey.ValidTo <= DateTime.Now)
                return true;

            var isLogged = ProgramRegistrarUtils.ProgramRegistrarLogin(privateKey, _programRegistrar);
            if (!isLogged) 
                throw new Exception("Помилка при зчитуванні ключа");
            
            var bus = await _programRegistrar.GetBusinessUnits(companyId);

            foreach (var bu in bus)
            {
                foreach (var prroInfo in bu.PrroInfos)
                {
                    var result = await IsOfflineSessionOpened(prroInfo.FiscalNumber, companyId);
                    if (result)
                    {
                        _programRegistrar.Logout();
                        throw new Exception(
                            $"Офлайн режим наразі активний на PRRO {prroInfo.FiscalNumber}. Завершіть офлайн сесію та спробуйте знову");
                    }
                }
            }

            _programRegistrar.Logout();
            return true;
        }

        /// <summary>
        /// Returns false when no state is stored for the PRRO. Otherwise an offline session counts
        /// as open whenever the next offline local number is not 1. For example, 1 gives false and
        /// 4 gives true.
        /// </summary>
        private async Task<bool> IsOfflineSessionOpened(long prroFiscalNumber, string companyId)
        {
            _storage.SetCompanyId(companyId);
            var state = await _storage.GetPrroStateByFiscalNumber(prroFiscalNumber);

            if (state == null) return false;

            return state.OfflineNextLocalNumber != 1;
        }

        /// <summary>
        /// The database record is removed first, and a missing record throws ArgumentException. For
        /// file keys, the key file is then deleted, followed by its serial folder. Directory.Delete
        /// without the recursive flag throws if other files remain in that folder.
        /// </summary>
        public async Task Delete(string serialNumber, string companyId)
        {
            _storage.SetCompanyId(companyId);
            var privateKeyEntity = await _storage.GetPrivateKey(serialNumber);

            if (privateKeyEntity == null)
                throw new ArgumentException($"PrivateKey with SerialNumber {serialNumber} not found.");

            var result = await _storage.DeletePrivateKey(serialNumber);

            if (!result)
                throw new Exception("Private key not deleted");
            // Hardware keys have no file on disk, so there is nothing more to remove.
            if (!IsFileKeyType(privateKeyEntity.KeyType)) return;

            if (File.Exists(privateKeyEntity.Path))
            {
                File.Delete(privateKeyEntity.Path);

                var directory = Path.GetDirectoryName(privateKeyEntity.Path);

                if (!string.IsNullOrWhiteSpace(directory)) Directory.Delete(directory);
            }
        }

        /// <summary>
        /// Returns whatever storage returns for the serial number in the given company.
        /// </summary>
        public async Task<PrivateKeyEntity> Get(string serialNumber, string companyId)
        {
            _storage.SetCompanyId(companyId);
            var result = await _storage.GetPrivateKey(serialNumber);

            return result;
        }

        /// <summary>
        /// Returns null when companyId is null, without touching the storage scope.
        /// </summary>
        public async Task<PrivateKeyEntity> GetByUser(Guid userId, string companyId)
        {
            if (_storage is PrroSqLiteStorage prroStorage && companyId != null)
            {
                _storage.SetCompanyId(companyId);
                var result = await prroStorage.GetPrivateKeyByUser(userId);

                return result;
            }

            return null;
        }

        public async Task<IEnumerable<CertificateStateModel>> GetAllByCompany(string companyId)
        {
            if (_storage is PrroSqLiteStorage prroStorage)
            {
                _storage.SetCompanyId(companyId);
                var result = await prroStorage.GetPrivateKeyStatesByUser();

                return result;
            }

            return new List<CertificateStateModel>();
        }

        /// <summary>
        /// Collects key states for every company by switching the storage scope in turn. After this
        /// call, the storage stays scoped to the last company in the list.
        /// </summary>
        public async Task<IEnumerable<CertificateStateModel>> GetAll()
        {
            if (_storage is PrroSqLiteStorage prroStorage)
            {
                var companies = await prroStorage.GetCompaniesId();
                var res = new List<CertificateStateModel>();
                
                foreach (var company in companies)
                {
                    _storage.SetCompanyId(company.ToString());

                    res.AddRange(await prroStorage.GetPrivateKeyStatesByUser());
                }

                return res;
            }

            return null;
        }

        /// <summary>
        /// Returns all keys stored for the given company.
        /// </summary>
        public async Task<IEnumerable<PrivateKeyEntity>> GetAll(string companyId)
        {
            _storage.SetCompanyId(companyId);
            var result = await _storage.GetAllPrivateKeys();

            return result;
        }
    }
}
