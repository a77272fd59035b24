/*
 * Stores and reads a receipt's extra details, such as a recipient e-mail address, in the
 * ReceiptExtensions table of a company's own database. Rows are keyed by the receipt's fiscal
 * number. Both methods open a transaction for the company and run a single statement through the
 * base class helpers.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Receipt;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public class ReceiptExtensionsStorage : SqLiteRepository
    {
        public ReceiptExtensionsStorage(IConfiguration configuration) : base(configuration)
        {
        }

        public async Task<bool> SaveReceiptExtensions(string fiscalNumber,
            ReceiptExtendedInfo extensions, string companyId)
        {
            // The anonymous object renames the fiscal number so that its @FiscalNumber parameter
            // fills the ReceiptFiscalNumber column.
            var dto = new
            {
                extensions.Id,
                extensions.RecipientEmailAddress,
                FiscalNumber = fiscalNumber
            };
            var sql =
                "INSERT INTO ReceiptExtensions(Id, RecipientEmailAddress, ReceiptFiscalNumber) VALUES(@Id, @RecipientEmailAddress, @FiscalNumber)";

            using var connection = Transaction(companyId);
            // True when the insert reports at least one affected row.
            return await ExecuteNonQueryAsync(sql, connection, dto) > 0;
        }

        public async Task<ReceiptExtendedInfo> GetReceiptExtensions(string fiscalNumber, string companyId)
        {
            using var connection = Transaction(companyId);
            // Gives the type's default value when no row matches the fiscal number.
            return await GetOneAsync<ReceiptExtendedInfo>(
                "SELECT * FROM ReceiptExtensions WHERE ReceiptFiscalNumber = @ReceiptFiscalNumber", connection,
                new {ReceiptFiscalNumber = fiscalNumber});
        }
    }
}
