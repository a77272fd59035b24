using AltaLia.EReceipt.DataAccess;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Company;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

using Xunit;

namespace AltaLia.EReceipt.Tests.Core
{
    // The main database in a temp folder (MainDatabaseName), made by DatabaseEditor. Company databases are
    // made beside the binaries, where the storages keep them, and removed with the folder.
    public sealed class CoreDatabase : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly List<Guid> _companies = new();

        public IConfiguration Configuration { get; }

        public CoreDatabase()
        {
            Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["UseMsSql"] = "false",
                ["MainDatabaseName"] = Path.Combine(_folder, "companies_information")
            }).Build();
            Assert.True(new DatabaseEditor(Configuration, NullLogger<DatabaseEditor>.Instance).CreateMainDatabase().Result);
        }

        // A company saved as the licence-gated CreateCompanyAndLicense does once the licence server has answered.
        public async Task<CompanyEntity> SaveCompany()
        {
            var company = new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Тест", EDRPOU = Random.Shared.Next(10000000, 99999999).ToString() };
            _companies.Add(company.Id);
            await new CompaniesService(new CompaniesSqLiteStorage(Configuration), null, null, null,
                new DatabaseEditor(Configuration, NullLogger<DatabaseEditor>.Instance)).SaveCompany(company);
            return company;
        }

        public static string CompanyDatabasePath(Guid companyId) => Path.Combine(AppContext.BaseDirectory, $"company_{companyId}_info.db");

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            foreach (var company in _companies)
                File.Delete(CompanyDatabasePath(company));
            Directory.Delete(_folder, true);
        }
    }
}
