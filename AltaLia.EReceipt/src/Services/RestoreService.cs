/*
 * Moves data from an older local SQLite backup into the current storage when the app starts with
 * no companies. RestoreData picks the source by which database file sits in the base directory and
 * runs one of two migrations. Each migration re-reads every backed-up private key, checks it,
 * fetches its business units from the server while logged in with that key, and saves the key and
 * its users. The newer-format path also copies store settings, fiscal register states, shifts and
 * receipts for each company. ApiState carries a busy flag and a progress percent during the run.
 */
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.DataAccess.Repository.RestoreDataStorage;
using AltaLia.EReceipt.Exceptions;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Models.Bakup;
using AltaLia.EReceipt.Models.Restore;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.Utils;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Models.ServerResponse.AvailableBusinessUnits;
using AltaLia.Prro.Documents.Models.ServerResponse.PrroState;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InternalReceipt = AltaLia.Prro.Documents.Internal.Models.Receipt;
using Receipt = AltaLia.EReceipt.Models.Bakup.Receipt;
using InternalZReport = AltaLia.Prro.Documents.Internal.Models.ZReport;
using Logging = Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Dto.Enums;
using AltaLia.EReceipt.SharedModels.StoreSettings;

namespace AltaLia.EReceipt.Services
{
	/// <summary>
	/// Inherits SQL helpers from SqLiteRepository (Transaction, ExecuteNonQueryAsync,
	/// GenerateSqlInsertFromObject, UseMsSql), which the user-saving methods below use directly.
	/// </summary>
	public class RestoreService : SqLiteRepository
	{
		private readonly CompaniesService _companyService;
		private readonly PrivateKeysService _privateKeysService;
		private readonly LicenseService _licenseService;
		private readonly LicenseValidator _licenseValidator;
		private readonly BackupFromHiPos3SqLiteStorage _backupFromHiPos3Storage;
		private readonly BackupFromHiPOS4SqLiteStorage _backupFromHiPos4Storage;
		private readonly AltaLia.Prro.Core.Services.IProgramRegistrar _programRegistrar;
		private readonly IPrroStorage _storage;
		private readonly ILoggerService _loggerService;
		private readonly StoreSettingsStorage _storeSettingsStorage;
		/// <summary>
		/// Backup checkout whose FiscalNumber becomes each restored user's DefaultFiscalNumber; if
		/// no checkout has this Id, that value is null.
		/// </summary>
		private const int DefaultCheckoutId = 1;
		/// <summary>
		/// Progress share of one company, set once per From4HiPOSTo4 run and read by SaveReceipts
		/// while it reports receipt progress.
		/// </summary>
		decimal _percentInOneCompany;
		/// <summary>
		/// One-based index of the company being restored; it is incremented at the start of each
		/// company and never reset here.
		/// </summary>
		int _currentCompanyNumber;
		/// <summary>
		/// A tenth of the per-company share, added once a company's keys and users are done;
		/// SaveReceipts adds it to its own progress figure.
		/// </summary>
		int _additionalPercent;


		public RestoreService(CompaniesService companyService,
							  PrivateKeysService privateKeysService,
							  LicenseService licenseService,
							  IConfiguration configuration,
							  LicenseValidator licenseValidator,
							  AltaLia.Prro.Core.Services.IProgramRegistrar programRegistrar,
							  BackupFromHiPos3SqLiteStorage backupFromHiPos3SqLiteStorage,
							  BackupFromHiPOS4SqLiteStorage backupFromHiPos4Storage,
							  ILoggerService loggerService,
							  IPrroStorage storage,
							  StoreSettingsStorage storeSettingsStorage)
			: base(configuration)
		{
			_companyService = companyService;
			_privateKeysService = privateKeysService;
			_licenseService = licenseService;
			_licenseValidator = licenseValidator;
			_programRegistrar = programRegistrar;
			_programRegistrar = programRegistrar;
			_backupFromHiPos3Storage = backupFromHiPos3SqLiteStorage;
			_backupFromHiPos4Storage = backupFromHiPos4Storage;
			_loggerService = loggerService;
			_storage = storage;
			_storeSettingsStorage = storeSettingsStorage;
		}

		/// <summary>
		/// Migration from the older backup format. Failures other than an unreadable key file throw
		/// RestoreDataException and stop the whole restore, because nothing else in this loop
		/// catches them.
		/// </summary>
		private async Task From3HiPOSTo4()
		{
			IEnumerable<PrivateKey> privateKeys = await _backupFromHiPos3Storage.GetAllPrivateKeys();
			IEnumerable<Checkout> checkouts = await _backupFromHiPos3Storage.GetAllCheckouts();
			// Looked up once and shared by every user restored in this run.
			long? defaultFiscalNumber = checkouts.FirstOrDefault(c => c.Id == DefaultCheckoutId)?.FiscalNumber;
			IEnumerable<long> activeCheckoutsFiscalNumber = checkouts.Where(s => s.IsActive).Select(c => c.FiscalNumber);

			foreach (PrivateKey privateKey in privateKeys)
			{
				PrivateKeyInfo? privateKeyInfo;
				try
				{
					// A key file that cannot be opened or decrypted is logged and skipped, so the
					// remaining keys are still restored.
					privateKeyInfo = PrivateKeyUtils.GetPrivateKeyInfo(privateKey.Path,
																											 privateKey.Password,
																											 privateKey.CertificateAuthorityId);
				}
				catch (Exception ex)
				{
					_loggerService.Log($"Приватний ключ з id - {privateKey.Id} неможливо зчитати", Logging.LogLevel.Debug);
					_loggerService.Log(ex);
					continue;
				}

				var certificate = _privateKeysService.GetCertificateByPrivateKey(privateKeyInfo);

				PrivateKeyValidationResult validateResult = _privateKeysService.ValidatePrivateKey(
					privateKeyInfo,
					certificate);

				// Keys that fail certificate validation are skipped silently: no company, key or
				// users are restored for them.
				if (validateResult.Status != CertificateValidationTypes.ValidationStatus.IsValid)
				{
					continue;
				}

				string edrpou = privateKeyInfo.GetEdrpouCode();
				CompanyEntity? company = await _companyService.GetCompanyByEdrpou(edrpou);

				// The company is matched by the EDRPOU code read from the key. The license file,
				// hardware id and server-side company id only change when no company with that
				// code exists yet.
				if (company == null)
				{
					var currentLicenseData = _licenseValidator.GetLicenseDataFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.lic"));

					if (currentLicenseData == null)
						throw new RestoreDataException("Файл ліцензії - license.lic не знайдено");

					bool changeHardwareIdResult = await _licenseService.ChangeHardwareId();
					if (!changeHardwareIdResult)
						throw new RestoreDataException("Помилка під час доступу до сервера ZENTRIX. Неможливо змінити HardwareId");

					DateTime? dateTo = null;

					// Only a trial license passes its end date to the new company license; for a
					// full license dateTo stays null.
					if (currentLicenseData.IsTrial)
						dateTo = currentLicenseData.ConvertedDateTo;

					company = await _companyService.CreateCompanyAndLicense(privateKeyInfo, dateTo: dateTo);
					if (company == null)
						throw new RestoreDataException("Помилка під час збереження компанії до бази даних");

					bool changeCompanyIdResult = await _licenseService.ChangeCompanyId(company.EDRPOU);
					if (!changeCompanyIdResult)
						throw new RestoreDataException("Помилка під час заміни ідентифікатора компанії на сервері");
				}

				validateResult.CertificateInfo = certificate;
				validateResult.PrivateKeyInfo = privateKeyInfo;

				PrivateKeyEntity privateKeyEntity = _privateKeysService.ToPrivateKeyEntity(
				validateResult,
				new CertificateCreateBaseModel
				{
					CmpIndex = privateKey.CertificateAuthorityId,
					Password = privateKey.Password
				},
				privateKey.Path);

				// GetBusinessUnitsFromServer needs this login with the same key, and Logout comes
				// only after the key is saved. A failed login or a null server answer throws and
				// ends the restore.
				bool isLogged = _programRegistrar.Login(privateKey.Path, privateKey.Password,
																								privateKey.CertificateAuthorityId);
				if (!isLogged)
					throw new RestoreDataException("Помилка читання приватного ключа");

				AvailableBusinessUnitsResponse? serverBusinessUnits = await _programRegistrar.GetBusinessUnitsFromServer();

				if (serverBusinessUnits == null)
					throw new RestoreDataException($"Бізнес одиниці для приватного ключа " +
																					   $"{privateKeyEntity.SerialNumber} не знайдено");

				privateKeyEntity.BusinessUnits =
					serverBusinessUnits.BusinessUnits?.Select(s => s.ToBusinessUnitEntity()).ToList();

				// A server-side register is marked active only if the backup had an active
				// checkout with the same fiscal number. Registers with no such match keep the flag
				// ToBusinessUnitEntity gave them.
				privateKeyEntity.BusinessUnits.ForEach(b => b.PrroInfos.ForEach(p =>
				{
					if (activeCheckoutsFiscalNumber.Contains(p.FiscalNumber))
						p.IsActive = true;
				}));

				await _privateKeysService.SavePrivateKeyToDb(privateKeyEntity, company.Id.ToString());
				_programRegistrar.Logout();

				// Users are linked to the key they used in the backup through PrivateKeyEntityId.
				// Only those users are restored under this key, each with the company found or
				// created above.
				IEnumerable<User> users = await _backupFromHiPos3Storage.GetAllUsersWithoutAdministrator();
				foreach (User user in users.Where(s => s.PrivateKeyEntityId == privateKey.Id))
				{
					AppIdentityUser identityUser = ToIdentityUser(user, company, privateKeyEntity, defaultFiscalNumber);
					await SaveUser(identityUser);
				}

				await _licenseValidator.UpdateLicenseFromServer(company);
			}
		}

		/// <summary>
		/// Migration from the newer backup format, which holds several companies. Errors are caught
		/// at three levels (per company, per key, per checkout) and logged, so one bad item skips
		/// only that item.
		/// </summary>
		private async Task From4HiPOSTo4()
		{
			ApiState.SetPercent(1);
			IEnumerable<Company> companies = await _backupFromHiPos4Storage.GetAllCompanies();
			// Built across all companies and handed to SaveReceipts to find the signing key of
			// each receipt. A key is added even if its login later fails.
			List<PrivateKeyEntity> newPrivateKeyEntities = new List<PrivateKeyEntity>();
			// Both operands are integers, so with 3 companies each gets 33 percent and the
			// float-free result is stored as a decimal.
			_percentInOneCompany = 100 / companies.Count();

			foreach (Company company in companies)
			{
				try
				{
					_currentCompanyNumber++;
					var isNeedToChangeCompanyName = false;
					// The company always gets a new Guid. Backup rows are read under the old id
					// and new rows are written under this one.
					CompanyEntity companyInNewDatabase = new CompanyEntity
					{
						CompanyLicensePath = company.CompanyLicensePath,
						EDRPOU = company.Edrpou,
						Id = Guid.NewGuid(),
						Name = company.Name
					};
					// A name containing this phrase (compared ignoring case) is replaced below by
					// the owner's full name from the first readable key of the company.
					if (company.Name.Contains("ФІЗИЧНА ОСОБА", StringComparison.InvariantCultureIgnoreCase))
					{
						isNeedToChangeCompanyName = true;
					}

					await _companyService.SaveCompany(companyInNewDatabase);

					// Both storages are scoped per company. The backup storage must point at the
					// old id and the target storage at the new id before any of the reads and
					// writes below.
					_backupFromHiPos4Storage.SetCompanyId(company.Id.ToString());
					_storage.SetCompanyId(companyInNewDatabase.Id.ToString());

					StoreSettingsModel storeSettings = await _backupFromHiPos4Storage.GetAllStoreSettings();
					storeSettings.CompanyId = companyInNewDatabase.Id;
					var newSettings = await _storeSettingsStorage.Get(companyInNewDatabase.Id.ToString());
					// Takes the Id of the settings row already stored for the new company, so the
					// Update overwrites that row with the backed-up values.
					storeSettings.Id = newSettings.Id;
					await _storeSettingsStorage.Update(storeSettings);
					IEnumerable<PrivateKey> privateKeys = await _backupFromHiPos4Storage.GetAllPrivateKeys();
					IEnumerable<Checkout> checkouts = await _backupFromHiPos4Storage.GetAllCheckouts();
					long? defaultFiscalNumber = checkouts.FirstOrDefault(c => c.Id == DefaultCheckoutId)?.FiscalNumber;
					IEnumerable<long> activeCheckoutsFiscalNumber = checkouts.Where(s => s.IsActive).Select(c => c.FiscalNumber);

					IEnumerable<User> users = await _backupFromHiPos4Storage.GetAllUsersWithoutAdministrator();

					foreach (PrivateKey privateKey in privateKeys)
					{
						try
						{
							PrivateKeyInfo? privateKeyInfo;
							try
							{
								privateKeyInfo = PrivateKeyUtils.GetPrivateKeyInfo(privateKey.Path,
																											 privateKey.Password,
																											 privateKey.CertificateAuthorityId);
							}
							catch (Exception e)
							{
								_loggerService.Log($"Приватний ключ з id - {privateKey.Id} неможливо зчитати", Logging.LogLevel.Debug);
								_loggerService.Log(e);
								continue;
							}

							// Done for the first readable key only, before validation; after that
							// the flag is cleared so later keys leave the name alone.
							if (isNeedToChangeCompanyName)
							{
								await _licenseService.ChangeCompanyName(privateKeyInfo.Owner.SubjFullName, company.Edrpou);
								companyInNewDatabase.Name = privateKeyInfo.Owner.SubjFullName;
								await _companyService.UpdateCompanyName(companyInNewDatabase);
								isNeedToChangeCompanyName = false;
							}

							var certificate = _privateKeysService.GetCertificateByPrivateKey(privateKeyInfo);

							PrivateKeyValidationResult validateResult = _privateKeysService.ValidatePrivateKey(
								privateKeyInfo,
								certificate);

							if (validateResult.Status != CertificateValidationTypes.ValidationStatus.IsValid)
							{
								continue;
							}

							validateResult.CertificateInfo = certificate;
							validateResult.PrivateKeyInfo = privateKeyInfo;
							PrivateKeyEntity privateKeyEntity = _privateKeysService.ToPrivateKeyEntity(
								validateResult,
								new CertificateCreateBaseModel
								{
									CmpIndex = privateKey.CertificateAuthorityId,
									Password = privateKey.Password
								},
								privateKey.Path);
							newPrivateKeyEntities.Add(privateKeyEntity);

							bool isLogged = _programRegistrar.Login(privateKey.Path, privateKey.Password,
																							privateKey.CertificateAuthorityId);
							if (!isLogged)
								throw new RestoreDataException("Login error");

							AvailableBusinessUnitsResponse? serverBusinessUnits = await _programRegistrar.GetBusinessUnitsFromServer();

							if (serverBusinessUnits == null)
								throw new RestoreDataException($"Бізнес одиниці для сертифікату Id - {privateKey.Id} не знайдено");

							privateKeyEntity.BusinessUnits =
								serverBusinessUnits.BusinessUnits?.Select(s => s.ToBusinessUnitEntity()).ToList();
							privateKeyEntity.BusinessUnits.ForEach(b => b.PrroInfos.ForEach(p =>
							{
								if (activeCheckoutsFiscalNumber.Contains(p.FiscalNumber))
									p.IsActive = true;
							}));
							_programRegistrar.Logout();

							// Here Logout runs before the save, unlike the older-format path. An
							// exception anywhere in this key's block is logged and the loop moves
							// on to the next key.
							await _privateKeysService.SavePrivateKeyToDb(privateKeyEntity, companyInNewDatabase.Id.ToString());

							foreach (User user in users.Where(s => s.PrivateKeyEntityId == privateKey.Id))
							{
								AppIdentityUser identityUser = ToIdentityUser(user, companyInNewDatabase, privateKeyEntity, defaultFiscalNumber);
								await SaveUser(identityUser);
							}

						}
						catch (Exception e)
						{
							_loggerService.Log(e);
						}
					}

					// With 33 percent per company this is 3. For the second company the reported
					// value is 3 + 33 × 1 = 36.
					_additionalPercent = (int)(_percentInOneCompany / 10);
					ApiState.SetPercent((int)(_additionalPercent + _percentInOneCompany * (_currentCompanyNumber - 1)));
					// The manager is restored without a key or default fiscal number, so only the
					// company link is set on that account.
					User? managerUser = users.FirstOrDefault(s => s.Role == RoleType.Manager);
					await SaveUser(ToIdentityUser(managerUser, companyInNewDatabase));

					foreach (Checkout checkout in checkouts)
					{
						try
						{
							// Checkouts without a saved register state are skipped, and their
							// shifts and receipts are not restored.
							PrroState? prroState = await _backupFromHiPos4Storage.GetPrroStateByFiscalNumber(checkout.FiscalNumber);

							if (prroState == null)
							{
								continue;
							}

							// The new state Id links every shift restored for this checkout to the
							// state row just written.
							Guid prroStateGuid = await SavePrroState(prroState);
							IEnumerable<Shift>? shiftsAndReceipts =
								await _backupFromHiPos4Storage.GetAllShiftsByFiscalNumber(checkout.FiscalNumber);
							await SaveReceipts(shiftsAndReceipts?.ToList(), newPrivateKeyEntities, prroStateGuid);
						}
						catch (Exception e)
						{
							_loggerService.Log(e);
						}
					}

					await _licenseValidator.UpdateLicenseFromServer(companyInNewDatabase);
				}
				catch (Exception e)
				{
					_loggerService.Log(e);
				}
			}
		}

		/// <summary>
		/// Only Manager is kept as a role; every other backup role becomes Cashier. The Id set here
		/// is replaced again in SaveUserMainInfo.
		/// </summary>
		private AppIdentityUser ToIdentityUser(User user,
											   CompanyEntity? company = null,
											   PrivateKeyEntity privateKeyEntity = null,
											   long? defaultFiscalNumber = null)
		{
			return new AppIdentityUser
			{
				Id = Guid.NewGuid(),
				UserName = user.UserName,
				IsActive = user.IsActive,
				CompanyId = company?.Id,
				FirstName = user.FirstName,
				LastName = user.LastName,
				Role = user.Role == RoleType.Manager ? RoleType.Manager : RoleType.Cashier,
				PasswordHash = user.PasswordHash,
				PrivateKeySerialNumber = privateKeyEntity?.SerialNumber,
				TaxDefinitions = user.TaxDefinitions,
				DefaultFiscalNumber = defaultFiscalNumber,
				TinName = user.TinName,
				ProgramRegistrarFiscalNumber = user.ProgramRegistrarFiscalNumber
			};
		}

		/// <summary>
		/// Turns a failed IdentityResult from CreateAsync into a RestoreDataException, which stops
		/// whichever loop level does not catch it.
		/// </summary>
		private async Task SaveUser(AppIdentityUser user)
		{
			var res = await CreateAsync(user);

			if (!res.Succeeded)
				throw new RestoreDataException($"Помилка відновлення користувача");
		}

		/// <summary>
		/// Returns the Guid made in ToPrroStateEntity, which SaveReceipts stores on each shift as
		/// PrroStateId.
		/// </summary>
		private async Task<Guid> SavePrroState(PrroState state)
		{
			PrroStateEntity prroStateEntity = ToPrroStateEntity(state);
			var res = await _storage.SaveOrUpdatePrroState(prroStateEntity);

			if (!res)
				throw new RestoreDataException("Помилка оновлення інформації про стан ПРРО");

			return prroStateEntity.Id;
		}

		private PrroStateEntity ToPrroStateEntity(PrroState state)
		{
			// The backup keeps the register state as a JSON string. Only the fields listed below
			// are carried over, plus the fiscal number from the backup row.
			PrroStateResponse prroState = FromJson(state.JsonPrroState);

			return new PrroStateEntity
			{
				CurrentShiftState = prroState.ShiftState,
				Id = Guid.NewGuid(),
				NextLocalNumber = prroState.NextLocalNum,
				OfflineNextLocalNumber = prroState.OfflineNextLocalNum,
				OfflineSeed = prroState.OfflineSeed,
				OfflineSessionDuration = prroState.OfflineSessionDuration,
				OfflineSessionId = prroState.OfflineSessionId,
				OfflineSessionsMonthlyDuration = prroState.OfflineSessionsMonthlyDuration,
				OfflineSupported = prroState.OfflineSupported,
				PrroFiscalNumber = state.PrroFiscalNumber
			};
		}

		private static PrroStateResponse? FromJson(string json)
		{
			return JsonConvert.DeserializeObject<PrroStateResponse>(json);
		}

		/// <summary>
		/// Saves each shift and then its receipts. A shift that fails to save skips all its
		/// receipts, while one failing receipt skips only itself. Null or empty input returns at
		/// once.
		/// </summary>
		private async Task SaveReceipts(List<Shift>? shifts, List<PrivateKeyEntity> privateKeys, Guid prroStateId)
		{
			if (shifts == null || shifts.Count == 0) return;

			int restoredReceiptCount = 0;
			int receiptCount = shifts.Sum(s => s.Receipts.Count);

			foreach (Shift shift in shifts)
			{
				try
				{
					ShiftEntity shiftEntity = ToShiftEntity(shift);
					shiftEntity.PrroStateId = prroStateId;
					// Shift saving needs the concrete SQLite storage. A different IPrroStorage
					// makes this cast throw, and the per-shift catch logs it.
					bool res = await ((PrroSqLiteStorage)_storage).SaveOrUpdateShift(shiftEntity);

					if (!res)
						throw new RestoreDataException("Помилка під час відновлення зміни");

					foreach (Receipt receipt in shift.Receipts)
					{
						try
						{
							// Uses the first key, across every restored company, whose
							// SubjectKeyId contains the receipt's CreateSubjectKeyId. With no
							// match the serial number is left null.
							var privateKeySerialNumber = privateKeys.FirstOrDefault(s => s.SubjectKeyId.Contains(receipt.CreateSubjectKeyId))?.SerialNumber;
							ReceiptEntity receiptEntity = ToReceiptEntity(receipt);
							// The order number is not a stored column in the backup, so it is read
							// from the receipt's XML header.
							receiptEntity.OrderNumber = DeserializeReceipt(receiptEntity).Head.OrderNumber;
							receiptEntity.ShiftId = shiftEntity.Id;
							receiptEntity.PrivateKeySerialNumber = privateKeySerialNumber;
							bool receiptResult = await _storage.SaveReceipt(receiptEntity);
							// Counted before the result check, so a receipt the storage rejects
							// still advances progress.
							restoredReceiptCount++;
							// The first term is integer division: with 50 receipts it is 0 for the
							// first 49 and 1 for the last. For company 2 at 33 percent, each
							// intermediate value is 0 + 3 + 33 = 36.
							ApiState.SetPercent((int)(restoredReceiptCount / receiptCount + _additionalPercent + _percentInOneCompany * (_currentCompanyNumber - 1)));
							if (!receiptResult)
								throw new RestoreDataException($"Помилка збереження чека");
						}
						catch (Exception e)
						{
							_loggerService.Log(e);
						}
					}
				}
				catch (Exception e)
				{
					_loggerService.Log(e);
				}
			}
		}

		/// <summary>
		/// Z-reports and ordinary receipts use different XML schemas. The Type field picks the
		/// model, and both map to a view model that has Head.OrderNumber.
		/// </summary>
		private IRegistrarEntry DeserializeReceipt(ReceiptEntity receiptEntity)
		{
			if (receiptEntity.Type == XmlEntityType.ZReport)
				return XmlConvertor.Deserialize<InternalZReport.ZReportContent>(receiptEntity.Xml).ToViewModel();

			return XmlConvertor.Deserialize<InternalReceipt.ReceiptBase>(receiptEntity.Xml).ToViewModel();
		}

		/// <summary>
		/// Writes the core account row first and the cashier details second. Both rely on the Id
		/// assigned in SaveUserMainInfo, so the order cannot be swapped. Any exception becomes a
		/// Failed result with code "Exception".
		/// </summary>
		public async Task<Microsoft.AspNetCore.Identity.IdentityResult> CreateAsync(AppIdentityUser user)
		{
			try
			{
				var res = await SaveUserMainInfo(user);

				// IdentityResult.Success is a shared instance, so this reference check treats
				// every other result as a failure and returns it unchanged.
				if (res != Microsoft.AspNetCore.Identity.IdentityResult.Success)
					return res;

				if (user.IsCashierUser())
					return await SaveUserExtendedInfo(user);

				return Microsoft.AspNetCore.Identity.IdentityResult.Success;
			}
			catch (Exception e)
			{
				return Microsoft.AspNetCore.Identity.IdentityResult.Failed(new Microsoft.AspNetCore.Identity.IdentityError
				{
					Code = "Exception",
					Description = e.Message + "\n" + e.InnerException?.Message
				});
			}
		}

		private async Task<Microsoft.AspNetCore.Identity.IdentityResult> SaveUserMainInfo(AppIdentityUser user)
		{
			// Every non-admin account is stored as active, whatever IsActive the backup held.
			if (user.Role != RoleType.Admin)
				user.IsActive = true;

			user.Id = Guid.NewGuid();
			var dtoBaseObject = new
			{
				user.Id,
				user.UserName,
				user.PasswordHash,
				user.ClientId,
				user.Role,
				user.IsActive,
				user.FirstName,
				user.LastName,
				user.CompanyId
			};

			// Passing a null name to Transaction opens the main database rather than a
			// company-scoped one. Exactly one inserted row counts as success.
			string sql = GenerateSqlInsertFromObject(dtoBaseObject, "Users");

			using (CustomTransaction connection = Transaction((string)null, System.Data.IsolationLevel.ReadCommitted))
			{
				int res = await ExecuteNonQueryAsync(sql, connection, dtoBaseObject);

				if (res != 1)
					return Microsoft.AspNetCore.Identity.IdentityResult.Failed(
						new Microsoft.AspNetCore.Identity.IdentityError
						{
							Code = "NotExpectedResult",
							Description = $"Expected insert result 1, got - {res}"
						});
			}

			return Microsoft.AspNetCore.Identity.IdentityResult.Success;
		}

		/// <summary>
		/// Cashier-only fields go into the Users table of the company-scoped database chosen by
		/// CompanyId. Rows match the main record through the same Id.
		/// </summary>
		private async Task<Microsoft.AspNetCore.Identity.IdentityResult> SaveUserExtendedInfo(AppIdentityUser user)
		{
			var dtoExtendedInfo = new
			{
				user.Id,
				user.PrivateKeySerialNumber,
				user.TaxDefinitions,
				user.TinName,
				user.DefaultFiscalNumber,
				user.ProgramRegistrarFiscalNumber
			};

			string sql = GenerateSqlInsertFromObject(dtoExtendedInfo, "Users");

			using (CustomTransaction companyConnection = Transaction(user.CompanyId.ToString(),
											   System.Data.IsolationLevel.ReadCommitted))
			{
				int res = await ExecuteNonQueryAsync(sql, companyConnection, dtoExtendedInfo);
				if (res != 1)
				{
					return Microsoft.AspNetCore.Identity.IdentityResult.Failed(
						new Microsoft.AspNetCore.Identity.IdentityError
						{
							Code = "NotExpectedResult",
							Description = $"Expected insert result 1, got - {res}"
						});
				}

			}

			return Microsoft.AspNetCore.Identity.IdentityResult.Success;
		}

		private ReceiptEntity ToReceiptEntity(Receipt receipt)
		{
			return new ReceiptEntity
			{
				CreatedAt = receipt.CreatedAt,
				FiscalNumber = receipt.FiscalNumber,
				Hash = receipt.Hash,
				OfflineSessionId = receipt.OfflineSessionId,
				SignedXml = receipt.SignedXml,
				PrroFiscalNumber = receipt.PrroFiscalNumber,
				TotalSum = receipt.TotalSum,
				Type = receipt.Type,
				Xml = receipt.Xml,
				Uploaded = receipt.Uploaded
			};
		}

		/// <summary>
		/// Id is always new, and PrroStateId is overwritten by SaveReceipts right after this
		/// mapping.
		/// </summary>
		private ShiftEntity ToShiftEntity(Shift shift)
		{
			return new ShiftEntity
			{
				ClosedAt = shift.ClosedAt,
				FinishBalance = (decimal)shift.FinishBalance,
				Id = Guid.NewGuid(),
				InitialBalance = (decimal)shift.InitialBalance,
				IsTestingMode = shift.IsTestingMode,
				OpenedAt = shift.OpenedAt,
				ShiftId = (long)shift.PrroShiftId,
				PrroStateId = shift.PrroStateId
			};
		}

		/// <summary>
		/// Restore only applies to SQLite. It is needed only when the current storage holds no
		/// company at all.
		/// </summary>
		public async Task<bool> IsNeedToRestoreData()
		{
			if (UseMsSql)
				return false;

			IEnumerable<CompanyEntity> currentCompanyCount = await _companyService.GetAllCompanies();
			return !currentCompanyCount.Any();
		}

		/// <summary>
		/// Presence of this database file in the application's base directory marks a newer-format
		/// backup.
		/// </summary>
		public bool IsNeedToRestoreFrom4HiPOS()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "main_info.db");

			return File.Exists(path);
		}

		/// <summary>
		/// Presence of this database file in the base directory marks an older-format backup. It is
		/// checked only when the newer-format file is absent.
		/// </summary>
		public bool IsNeedToRestoreFrom3HiPOS()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "first_instance_paymentInfo.db");

			return File.Exists(path);
		}

		/// <summary>
		/// When both backup files exist, only the newer format is restored. When neither exists,
		/// nothing happens. RestoreDataException is rethrown as is, other exceptions are wrapped in
		/// one, and the busy flag is always cleared.
		/// </summary>
		public async Task RestoreData()
		{
			try
			{
				ApiState.SetActionInProgress(true);
				if (IsNeedToRestoreFrom4HiPOS())
				{
					await From4HiPOSTo4();
				}
				else if (IsNeedToRestoreFrom3HiPOS())
				{
					await From3HiPOSTo4();
				}
			}
			catch (RestoreDataException e)
			{
				_loggerService.Log(e);
				throw;
			}
			catch (Exception e)
			{
				_loggerService.Log(e);
				throw new RestoreDataException("Помилка під час відновлення даних. Зверніться до служби підтримки.", e);
			}
			finally
			{
				ApiState.SetActionInProgress(false);
			}
		}
	}
}
