/*
 * Adds a paper width to the periodic report request for formatted output.
 */
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.SalesReport
{
    public class GetFormattedPeriodicReportModel : GetPeriodicReportModel
    {
        public PaperWidth PaperWidth { get; set; }
    }
}
