/*
 * Reads data for a restore from a single SQLite file, first_instance_paymentInfo.db in the
 * application base directory, whichever company is involved: business units, private keys, shifts,
 * receipts, users and checkouts. Each method builds its own connection through
 * GetSqLiteConnection, wraps it with Transaction and runs one query through the base helpers. The
 * SQLite file is used even when UseMsSql is set, while locking and the sync or async path still
 * follow UseMsSql.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.Models.Bakup;

namespace AltaLia.EReceipt.DataAccess.Repository.RestoreDataStorage
{
    public class BackupFromHiPos3SqLiteStorage : SqLiteRepository
    {
        /// <summary>
        /// Used as the database file name, not as a company id passed to GetConnection.
        /// </summary>
        private readonly string _companyId = "first_instance_paymentInfo";

        public BackupFromHiPos3SqLiteStorage(IConfiguration configuration) : base(configuration)
        {
        }

        public async Task<IEnumerable<BusinessUnit>> GetBusinessUnitsBySerialNumber(string serialNumber)
        {
            using var connection = Transaction(GetSqLiteConnection(_companyId));
            return await GetManyAsync<BusinessUnit>("SELECT Id, PrivateKeySerialNumber, BusinessUnitJson, CreatedAt FROM BusinessUnits WHERE PrivateKeySerialNumber = @SerialNumber", connection, new {SerialNumber = serialNumber});
        }

        public async Task<IEnumerable<PrivateKey>> GetAllPrivateKeys()
        {
            using var connection = Transaction(GetSqLiteConnection(_companyId));
            return await GetManyAsync<PrivateKey>("SELECT Id, CertificateAuthorityId, Path, Password, FullName, ValidFrom, ValidTo, CreatedAt FROM PrivateKeys", connection);
        }

        public async Task<bool> IsExistNotUploadedReceipts()
        {
            using var connection = Transaction(GetSqLiteConnection(_companyId));
            // SELECT 1 maps to true when any not-uploaded row exists; with no rows the default
            // false comes back.
            return await GetOneAsync<bool>("SELECT 1 FROM XmlEntities WHERE Uploaded = 0", connection);
        }

        public async Task<IEnumerable<Shift>> GetAllShiftsByFiscalNumber(long prroFiscalNumber)
        {
            using var connection = Transaction(GetSqLiteConnection(_companyId));
            return await GetManyAsync<Shift>("SELECT * FROM Shifts WHERE PrroFiscalNumber = @PrroFiscalNumber", connection, new {PrroFiscalNumber = prroFiscalNumber});
        }

        public async Task<IEnumerable<Receipt>> GetReceiptsByShift(int shiftId)
        {
            using var connection = Transaction(GetSqLiteConnection(_companyId));
            // Columns of both joined tables are mapped onto Receipt by name.
            return await GetManyAsync<Receipt>("SELECT * FROM Receipts INNER JOIN XmlEntities ON Receipts.XmlEntityId = XmlEntities.Id WHERE Receipts.StorageShiftId = @ShiftId", connection, new {ShiftId = shiftId});
        }

        public async Task<IEnumerable<User>> GetAllUsersWithoutAdministrator()
        {
            using var connection = Transaction(GetSqLiteConnection(_companyId));
            return await GetManyAsync<User>("SELECT * FROM Users WHERE IsAdministrator = 0", connection);
        }

        public async Task<IEnumerable<Checkout>> GetAllCheckouts()
        {
            using var connection = Transaction(GetSqLiteConnection(_companyId));
            return await GetManyAsync<Checkout>("SELECT * FROM Checkouts", connection);
        }
    }
}
