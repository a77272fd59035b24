using AltaLia.Prro.Dto.Report;

namespace AltaLia.Prro.Core.Interfaces.Db;

/// <summary>
/// Storage of the tax forms sent and the tickets the tax service returned for them.
/// </summary>
public interface IDocumentStorage
{
    void SetCompanyId(string companyId);
    ValueTask<IEnumerable<Report>> GetAllReports();
    ValueTask<Report> GetReportById(Guid id);
    ValueTask<Report> GetReportByFileName(string fileName);
    ValueTask<bool> SaveOrUpdateReport(Report report);
    ValueTask<bool> DeleteReport(Guid id);
    ValueTask<IEnumerable<Ticket>> GetAllTicketsByReportId(Guid id);
    ValueTask<Ticket> GetTicketById(Guid id);
    ValueTask<Ticket> GetTicketByNumber(string number);
    ValueTask<bool> SaveTicket(Ticket ticket);
}
