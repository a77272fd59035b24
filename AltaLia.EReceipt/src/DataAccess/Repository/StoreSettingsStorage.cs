/*
 * Reads and updates the store settings row kept in each company's own database, reaching it
 * through a transaction opened for the company id.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.StoreSettings;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public class StoreSettingsStorage : SqLiteRepository
    {
        public StoreSettingsStorage(IConfiguration configuration) : base(configuration)
        {
        }

        public async Task<StoreSettingsModel> Update(StoreSettingsModel settingsModel)
        {
            try
            {
                using var transaction = Transaction(settingsModel.CompanyId.ToString());

                // Every property except Id and CompanyId becomes a SET column, and the model
                // itself supplies the parameters, including @Id for the WHERE clause.
                var sql = GenerateSqlUpdateFromObject(settingsModel,
                    "StoreSettings",
                    "Id = @Id",
                    "Id", "CompanyId");
                var res = await ExecuteNonQueryAsync(sql, transaction, settingsModel);
                // Zero affected rows, meaning no settings row has that Id, also throws.
                if (res != 1)
                    throw new Exception($"Expected update result 1, got - {res}");

                return settingsModel;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public async Task<StoreSettingsModel> Get(string companyId)
        {
            using var connection = Transaction(companyId);
            // There is no WHERE clause, so the first row of the company's StoreSettings table
            // comes back, or the default when the table is empty.
            return await GetOneAsync<StoreSettingsModel>("SELECT * FROM StoreSettings", connection);
        }
    }
}
