/*
 * Exercises the core services against real SQLite files. xUnit builds a new CoreTests for every
 * test, and so a new CoreDatabase with its own main database, and disposes it afterwards, which
 * deletes the company databases made along the way. Each test first saves a company through
 * CoreDatabase.SaveCompany, then stores and reads back one kind of data for it through the storage
 * or service under test. Every round trip therefore relies on the company database that saving
 * creates.
 */
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Enums;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.Tests.Signing;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.PrroInfo;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Shift;
using Microsoft.Extensions.Logging.Abstractions;

using Xunit;

namespace AltaLia.EReceipt.Tests.Core
{
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// Created per test instance, so no test sees another test's companies or files.
        /// </summary>
        private readonly CoreDatabase _db = new();

        public void Dispose() => _db.Dispose();

        [Fact]
        public async Task SaveCompany_StoresCompanyAndCreatesItsDatabase()
        {
            var company = await _db.SaveCompany();

            // The EDRPOU is a random eight-digit number, so looking it up finds only this test's
            // company.
            var stored = await new CompaniesSqLiteStorage(_db.Configuration).GetCompanyByEdrpou(company.EDRPOU);

            Assert.Equal(company.Id, stored.Id);
            // Saving a company also creates its own database file beside the binaries, and
            // CoreDatabase.Dispose deletes it by the same path.
            Assert.True(File.Exists(CoreDatabase.CompanyDatabasePath(company.Id)));
        }

        [Fact]
        public async Task Cashier_IsStoredAndFoundByName_WithCompanyData()
        {
            var company = await _db.SaveCompany();
            var storage = new IdentityUserStorage(NullLogger<IdentityUserStorage>.Instance, _db.Configuration);
            // The cashier carries a company, key serial, fiscal number and one tax definition, so
            // the lookup can show each of them survives the trip through storage. The user name
            // includes the EDRPOU to keep it unique.
            var user = new AppIdentityUser
            {
                UserName = "kasyr-" + company.EDRPOU, PasswordHash = "hash", Role = RoleType.Cashier, CompanyId = company.Id,
                PrivateKeySerialNumber = "5A01", DefaultFiscalNumber = 4000000001,
                TaxDefinitions = new List<TaxDefinition> { new() { Letter = 'А', Name = "ПДВ", Percent = 20 } }
            };

            Assert.True((await storage.CreateAsync(user, default)).Succeeded);
            var found = await storage.FindByNameAsync(user.UserName, default);

            Assert.Equal(user.Id, found.Id);
            Assert.Equal(company.Id, found.CompanyId);
            Assert.Equal("5A01", found.PrivateKeySerialNumber);
            Assert.Equal(4000000001, found.DefaultFiscalNumber);
            // Assert.Single fails if the tax list comes back empty or duplicated, and the 20
            // percent is then checked on the one row.
            Assert.Equal(20, Assert.Single(found.TaxDefinitions).Percent);
        }

        [Fact]
        public async Task PrivateKey_IsReadSavedAndListed()
        {
            var company = await _db.SaveCompany();
            var service = new PrivateKeysService(new PrroSqLiteStorage(_db.Configuration), null);
            // TestKeys.Pkcs12 builds a key container for the owner and the company's EDRPOU under
            // the same password passed here, so validation can open it. CmpIndex and KeyType
            // describe a key read from a file.
            var key = new InternalCertificateCreateModel
            {
                PrivatePart = TestKeys.Pkcs12("Іваненко Іван", company.EDRPOU, "пароль-1"), CertificatePart = Array.Empty<byte>(),
                Password = "пароль-1", CmpIndex = 1, KeyType = PrivateKeyType.File
            };

            // Saving needs the validation result, so the key is read and checked first and the
            // entity is built from that result.
            var validation = service.ReadAndValidate(key);
            Assert.Equal(CertificateValidationTypes.ValidationStatus.IsValid, validation.Status);
            await service.SavePrivateKeyToDb(service.ToPrivateKeyEntity(validation, key, "private.key"), company.Id.ToString());

            // Keys are listed per company id, and after the single save exactly one must be there.
            var stored = Assert.Single(await service.GetAll(company.Id.ToString()));
            Assert.Equal(validation.PrivateKeyInfo.Owner.Serial, stored.SerialNumber);
            Assert.Equal("Іваненко Іван", stored.FullName);
            // True because the key was made with the company's own EDRPOU.
            Assert.True(service.IsPrivateKeyEdrpouEqualsCompanyEdrpou(validation.PrivateKeyInfo, company));
        }

        [Fact]
        public async Task StoreSettings_AreSavedAndRead()
        {
            var company = await _db.SaveCompany();
            var storage = new StoreSettingsStorage(_db.Configuration);
            // Get is called before any update, so it returns an object for a new company. The test
            // then changes fields of several kinds (text with a line break, an enum, a number, a
            // list) and writes them back.
            var settings = await storage.Get(company.Id.ToString());
            settings.CompanyId = company.Id;
            settings.HeaderLines = "ТОВ Тест\nвул. Хрещатик, 1";
            settings.HeaderAlign = Align.Left;
            settings.SmtpPort = 2525;
            settings.DefaultTaxSymbols = new List<TaxDefinition> { new() { Letter = 'Б', Name = "ПДВ", Percent = 7 } };

            await storage.Update(settings);
            var read = await storage.Get(company.Id.ToString());

            // The same Id shows that Update kept the record Get returned.
            Assert.Equal(settings.Id, read.Id);
            Assert.Equal(settings.HeaderLines, read.HeaderLines);
            Assert.Equal(Align.Left, read.HeaderAlign);
            Assert.Equal(2525, read.SmtpPort);
            Assert.Equal('Б', Assert.Single(read.DefaultTaxSymbols).Letter);
        }

        [Fact]
        public async Task Checkout_ShowsItsShiftOpenUntilClosed()
        {
            var company = await _db.SaveCompany();
            var storage = new PrroSqLiteStorage(_db.Configuration);
            // The storage works on one company's database, so the company is chosen here before
            // any write.
            storage.SetCompanyId(company.Id.ToString());
            // The checkout view joins key, business unit, PRRO, state and shift, so every link is
            // set up. Fiscal number 4000000001 ties the PRRO info to the state, and PrroStateId
            // ties the shift to the state.
            await storage.InsertOrUpdatePrivateKey(new PrivateKeyEntity
            {
                SerialNumber = "5A01", FullName = "Іваненко Іван", ValidFrom = DateTime.Now, ValidTo = DateTime.Now.AddYears(1),
                BusinessUnits = new List<BusinessUnitEntity>
                {
                    new() { Entity = 1, Name = "Магазин", PrroInfos = new List<PrroInfoEntity> { new() { FiscalNumber = 4000000001, Name = "Каса 1", IsActive = true } } }
                }
            });
            var state = new PrroStateEntity { Id = Guid.NewGuid(), PrroFiscalNumber = 4000000001 };
            await storage.SaveOrUpdatePrroState(state);
            // No ClosedAt is set, so this shift counts as open.
            var shift = new ShiftEntity { Id = Guid.NewGuid(), ShiftId = 1, PrroStateId = state.Id, OpenedAt = DateTime.Now };
            await storage.SaveOrUpdateShift(shift);
            var checkouts = new CheckoutService(null, _db.Configuration);

            // Read once while the shift is open and again after saving the same shift Id with
            // ClosedAt, so both views come from one checkout.
            var opened = Assert.Single(await checkouts.GetAll(company.Id.ToString()));
            shift.ClosedAt = DateTime.Now;
            await storage.SaveOrUpdateShift(shift);
            var closed = Assert.Single(await checkouts.GetAll(company.Id.ToString()));

            Assert.True(opened.IsShiftOpen);
            Assert.Equal("Магазин", opened.BusinessUnitName);
            Assert.False(closed.IsShiftOpen);
        }

        [Fact]
        public async Task License_IsRefusedForCompanyWithoutLicenseFile()
        {
            var company = await _db.SaveCompany();

            // The company was saved without any licence file, so the validator must refuse it.
            var status = await new LicenseValidator(new CompaniesSqLiteStorage(_db.Configuration), null, null).ValidateLicense(company.Id);

            Assert.Equal(LicenseStatus.InvalidLicense, status);
        }
    }
}
