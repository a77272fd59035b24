using System.Globalization;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Receipt;

namespace AltaLia.Prro.Core.Utils;

public static class RegistrarEntryExtensions
{
    /// <summary>
    /// Address of the check lookup in the tax service's electronic cabinet (the receipt's QR code).
    /// </summary>
    public const string FiscalCabinetCheckUrl = "https://cabinet.tax.gov.ua/cashregs/check";

    /// <summary>
    /// Reads the stored document's XML: a Z report or a check.
    /// </summary>
    public static IRegistrarEntry ToRegistrarEntry(this ReceiptEntity entity) => entity.Type == XmlEntityType.ZReport
        ? XmlConvertor.Deserialize<ZReportContent>(entity.Xml)
        : XmlConvertor.Deserialize<ReceiptBase>(entity.Xml);

    /// <summary>
    /// Link by which a buyer checks the receipt in the tax service's cabinet: fiscal number,
    /// register, date, time and sum.
    /// </summary>
    public static string GetFiscalCabinetUrl(this ReceiptBase receipt) =>
        $"{FiscalCabinetCheckUrl}?id={receipt.Head.FiscalNumber}&fn={receipt.Head.FiscalrroNumber}" +
        $"&date={receipt.Head.Date:yyyyMMdd}&time={receipt.Head.Time:HH:mm:ss}" +
        $"&sm={(receipt.Total?.TotalSum ?? 0).ToString("0.00", CultureInfo.InvariantCulture)}";
}
