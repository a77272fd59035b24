using AltaLia.Prro.Documents.Models.ZReport;

namespace AltaLia.Prro.Dto.Shift;

/// <summary>
/// A shift of a register; ShiftId is its number on the fiscal server.
/// </summary>
public class ShiftEntity
{
    public Guid Id { get; set; }
    public long ShiftId { get; set; }
    public Guid PrroStateId { get; set; }
    public long PrroFiscalNumber { get; set; }
    public DateTime OpenedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public decimal InitialBalance { get; set; }
    public decimal FinishBalance { get; set; }
    public bool IsTestingMode { get; set; }
}

public static class ShiftExtensions
{
    /// <summary>
    /// Cash in the till at the end of the shift: the opening balance, plus cash sales and service
    /// deposits, less cash refunds and service issues.
    /// </summary>
    public static decimal GetShiftTotalCash(this ShiftEntity shift, ZReportContent report) =>
        shift.InitialBalance
        + (report.Sales?.GetTotalCash() ?? decimal.Zero)
        - (report.Refunds?.GetTotalCash() ?? decimal.Zero)
        + (report.Body?.ServiceInput ?? decimal.Zero)
        - (report.Body?.ServiceOutput ?? decimal.Zero);
}
