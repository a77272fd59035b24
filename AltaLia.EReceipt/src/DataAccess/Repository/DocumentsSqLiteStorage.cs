/*
 * Stores and queries report rows in Documents and their Tickets through the inherited
 * SqLiteRepository helpers, as an IDocumentStorage. Each method opens its own ReadCommitted
 * Transaction scope keyed by the company id in _companyId, runs one statement and disposes the
 * scope on return. SetCompanyId is therefore meant to be called first; only the two filter methods
 * fall back to the filter's CompanyId when none was set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Documents;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Dto.Report;
using Dapper;
using Microsoft.Data.Sqlite;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public class DocumentsSqLiteStorage : SqLiteRepository, IDocumentStorage
    {
        /// <summary>
        /// Company id handed to each Transaction call; null until SetCompanyId sets it.
        /// </summary>
        private string _companyId;

        public DocumentsSqLiteStorage(IConfiguration configuration) : base(configuration)
        {
        }
        
        public void SetCompanyId(string companyId)
        {
            _companyId = companyId;
        }

        public async ValueTask<bool> DeleteReport(Guid id)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            // True when at least one Documents row with this Id was deleted; a missing id gives
            // false.
            return await ExecuteNonQueryAsync("DELETE FROM Documents WHERE Id = @Id", connection, new {Id = id}) > 0;
        }

        public async ValueTask<IEnumerable<Report>> GetAllReports()
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            // ToList reads the whole result while the scope is still open, since it is disposed
            // when the method returns; a null result stays null.
            return (await GetManyAsync<Report>("SELECT * FROM Documents", connection, null))?.ToList();
        }

        public async ValueTask<IEnumerable<Ticket>> GetAllTicketsByReportId(Guid id)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            // Tickets point to their report through DocumentId, so this returns all tickets of one
            // report.
            return (await GetManyAsync<Ticket>("SELECT * FROM Tickets WHERE DocumentId = @DocumentId", connection, new { DocumentId = id }))?.ToList();
        }

        public async ValueTask<Report> GetReportByFileName(string fileName)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            return await GetOneAsync<Report>("SELECT * FROM Documents WHERE FileName = @FileName", connection, new {FileName = fileName});
        }

        public async ValueTask<IEnumerable<Report>> GetReportsByFilter(DocumentsFilterModel filter)
        {
            // UseMsSql picks the paging syntax: SQL Server needs ORDER BY before OFFSET/FETCH,
            // while SQLite's LIMIT @Skip, @Take takes the offset first and the count second, so
            // Skip 20 and Take 10 return rows 21 to 30. The company id falls back to
            // filter.CompanyId when SetCompanyId was not called.
            var sql = UseMsSql
                ? $"SELECT * FROM Documents ORDER BY Id OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY"
                : $"SELECT * FROM Documents LIMIT @Skip, @Take";
            using  var connection = Transaction(_companyId ?? filter.CompanyId.ToString(), IsolationLevel.ReadCommitted);
            return await GetManyAsync<Report>(sql,
                connection, new { filter.Skip, filter.Take });
        }

        public async ValueTask<IEnumerable<Ticket>> GetTicketsByFilter(DocumentsFilterModel filter)
        {
            // Same paging choice and company-id fallback as GetReportsByFilter, applied to
            // Tickets.
            var sql = UseMsSql
                ? $"SELECT * FROM Tickets ORDER BY Id OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY"
                : $"SELECT * FROM Tickets LIMIT @Skip, @Take";
            using  var connection = Transaction(_companyId ?? filter.CompanyId.ToString(), IsolationLevel.ReadCommitted);
            
            return await GetManyAsync<Ticket>(
                sql,
                connection, new { filter.Skip, filter.Take });
        }

        public async ValueTask<Report> GetReportById(Guid id)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            return await GetOneAsync<Report>("SELECT * FROM Documents WHERE Id = @Id", connection, new {Id = id});
        }

        public async ValueTask<Ticket> GetTicketById(Guid id)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            return await GetOneAsync<Ticket>("SELECT * FROM Tickets WHERE Id = @Id", connection, new {Id = id});
        }

        public async ValueTask<Ticket> GetTicketByNumber(string number)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            return await GetOneAsync<Ticket>("SELECT * FROM Tickets WHERE Number = @Number", connection, new {Number = number});
        }

        public async ValueTask<bool> SaveOrUpdateReport(Report report)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            // Runs an INSERT with the report's Id, FileName, Xml, CreatedAt and Type bound by
            // name; true when any row was written.
            return await ExecuteNonQueryAsync(
                "INSERT INTO Documents(Id, FileName, Xml, CreatedAt, Type) VALUES(@Id, @FileName, @Xml, @CreatedAt, @Type)",
                connection, report) > 0;
        }

        public async ValueTask<bool> SaveTicket(Ticket ticket)
        {
            using  var connection = Transaction(_companyId, IsolationLevel.ReadCommitted);
            // Inserts one ticket bound from its properties, including the DocumentId that links it
            // to a report.
            return await ExecuteNonQueryAsync(
                $"INSERT INTO Tickets(Id, Type, Response, Number, DocumentId) VALUES(@Id, @Type, @Response, @Number, @DocumentId)",
                connection, ticket) > 0;
        }
    }
}
