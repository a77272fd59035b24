/*
 * Defaults the range to StartOfMonth of the date one month back and EndOfMonth of now, both taken
 * from local time. The fiscal number filter is optional.
 */
using AltaLia.Prro.Core.Utils;

namespace AltaLia.EReceipt.SharedModels.FilteringModels;

public class ReportFilterModel
{
    public ReportFilterModel()
    {
        StartDate = DateTime.Now.AddMonths(-1).StartOfMonth();
        EndDate = DateTime.Now.EndOfMonth();
    }

    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public long? FiscalNumberPRRO { get; set; }
}
