/*
 * Maps the internal receipt and Z report models onto the public models of the same names, returned
 * as IRegistrarEntry, by assigning each part: six parts for a receipt and four for a Z report.
 */
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;

namespace AltaLia.Prro.Documents.Utils;

public static class ViewModelExtensions
{
    public static IRegistrarEntry ToViewModel(this Internal.Models.Receipt.ReceiptBase receipt) => new ReceiptBase
    {
        Head = receipt.Head,
        Total = receipt.Total,
        Pay = receipt.Pay,
        Tax = receipt.Tax,
        Body = receipt.Body,
        Ptks = receipt.Ptks
    };

    public static IRegistrarEntry ToViewModel(this Internal.Models.ZReport.ZReportContent report) => new ZReportContent
    {
        Head = report.Head,
        Sales = report.Sales,
        Refunds = report.Refunds,
        Body = report.Body
    };
}
