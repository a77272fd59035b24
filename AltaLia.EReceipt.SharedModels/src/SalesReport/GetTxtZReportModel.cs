/*
 * Text Z report request keyed by fiscal number, with a paper width.
 */
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.SalesReport
{
    public class GetTxtZReportModel
    {
        public string FiscalNumber { get; set; }

        public PaperWidth PaperWidth { get; set; }
    }
}
