using AltaLia.Prro.Documents.Models.ZReport;

namespace AltaLia.Prro.Core.Models.PeriodicReport;

/// <summary>
/// The Z reports of the registers over a period, summed: sales and refunds by payment form and
/// tax, service deposits and issues.
/// </summary>
public class PeriodicReport
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<long> RegistrarFiscalNumbers { get; set; }
    public int ShiftsCount { get; set; }
    public ZReportPay Sales { get; set; }
    public ZReportPay Refunds { get; set; }
    public ZReportBody Body { get; set; }
}
