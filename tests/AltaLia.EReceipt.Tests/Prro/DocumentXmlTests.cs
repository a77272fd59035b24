/*
 * Serializes a receipt and a Z report with XmlConvertor and checks the root name and a few fields
 * of the XML. It then reads the XML back through ReceiptEntity.ToRegistrarEntry, using the entity
 * type, and requires the re-serialized XML to match exactly, so any field lost or reformatted on
 * the round trip fails the test.
 */
using System.Xml.Linq;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Receipt;
using Xunit;

namespace AltaLia.EReceipt.Tests.Prro;

public class DocumentXmlTests
{
    /// <summary>
    /// A fixed moment with a single-digit month, minute and second, so the zero-padding in the date
    /// and time fields is visible.
    /// </summary>
    private static readonly DateTime At = new(2024, 5, 17, 14, 5, 9);

    [Fact]
    public void ReceiptIsWrittenAsCheckAndReadBackEqual()
    {
        var receipt = new ReceiptBase
        {
            Head = new ReceiptHead
            {
                DocumentType = DocumentType.SaleGoods, DocumentSubType = CheckDocumentSubType.CheckGoods, Uid = Guid.NewGuid(),
                Tin = "34554363", OrganizationName = "ТОВ Тест", PointName = "Магазин", PointAddress = "м. Київ",
                Date = At.Date, Time = At, OrderNumber = 7, PrroLocalNumber = 1, FiscalrroNumber = 4000000001,
                CashierName = "Іваненко І.І.", FiscalNumber = "12345", TestMode = true
            },
            Total = new ReceiptTotal { TotalSum = 170m },
            Pay = new List<ReceiptPayItem> { new() { RowNumber = 1, Code = 0, Name = "ГОТІВКА", Sum = 170m, Provided = 200m, Remains = 30m } },
            Tax = new List<ReceiptTaxItem> { new() { RowNumber = 1, Type = 0, Name = "ПДВ", Letter = "А", Percent = 20m, Turnover = 120m, SourceSum = 120m, Sum = 20m } },
            Body = new List<ReceiptBodyItem>
            {
                new() { RowNumber = 1, Code = "1", Name = "Хліб", Amount = 2m, Price = 60m, Letters = "А", Cost = 120m },
                new() { RowNumber = 2, Code = "2", Name = "Вода", Amount = 1m, Price = 50m, Cost = 50m }
            }
        };

        var xml = XmlConvertor.Serialize(receipt);
        var root = XDocument.Parse(xml).Root!;
        Assert.Equal("CHECK", root.Name.LocalName);
        // The date is written day, month, year with no separators: 17 May 2024 gives 17052024, and
        // 14:05:09 gives 140509.
        Assert.Equal("17052024", root.Element("CHECKHEAD")!.Element("ORDERDATE")!.Value);
        Assert.Equal("140509", root.Element("CHECKHEAD")!.Element("ORDERTIME")!.Value);
        Assert.Equal(2, root.Element("CHECKBODY")!.Elements("ROW").Count());

        // The Type field tells ToRegistrarEntry which document to parse the XML as.
        var read = new ReceiptEntity { Type = XmlEntityType.Receipt, Xml = xml }.ToRegistrarEntry();

        // Comparing the re-serialized XML checks every field at once.
        Assert.Equal(xml, XmlConvertor.Serialize((ReceiptBase)read));
        // The time must survive to the second, not just the date.
        Assert.Equal(At, read.Head.Time);
        // The check link carries fiscal number 12345, register 4000000001, the date as yyyyMMdd,
        // the time with colons and the total with two decimals, 170.00.
        Assert.Equal("https://cabinet.tax.gov.ua/cashregs/check?id=12345&fn=4000000001&date=20240517&time=14:05:09&sm=170.00",
            new ReceiptExtended { Receipt = read }.QrLink);
    }

    [Fact]
    public void ZReportIsWrittenAsZrepAndReadBackEqual()
    {
        var report = new ZReportContent
        {
            Head = new ZReportHead { Uid = Guid.NewGuid(), Tin = "34554363", Date = At.Date, Time = At, FiscalrroNumber = 4000000001, FiscalNumber = "12346", CashierName = "Іваненко І.І." },
            Sales = new ZReportPay
            {
                Sum = 170m, OrdersCount = 1,
                PayForms = new List<ZReportPayForm> { new() { RowNumber = 1, Code = 0, Name = "ГОТІВКА", Sum = 170m } },
                Taxes = new List<ZReportTax> { new() { RowNumber = 1, Type = 0, Name = "ПДВ", Letter = "А", Percent = 20m, SourceSum = 120m, Sum = 20m } }
            },
            Body = new ZReportBody { ServiceInput = 100m, ServiceOutput = 30m }
        };

        var xml = XmlConvertor.Serialize(report);
        var root = XDocument.Parse(xml).Root!;
        Assert.Equal("ZREP", root.Name.LocalName);
        // The 170m sales sum appears as 170 under ZREPREALIZ/SUM, and the 100m service input
        // appears under ZREPBODY/SERVICEINPUT.
        Assert.Equal("170", root.Element("ZREPREALIZ")!.Element("SUM")!.Value);
        Assert.Equal("100", root.Element("ZREPBODY")!.Element("SERVICEINPUT")!.Value);

        var read = new ReceiptEntity { Type = XmlEntityType.ZReport, Xml = xml }.ToRegistrarEntry();

        // IsZReport on the head shows the entry was read as a Z report and not as a receipt.
        Assert.True(read.Head.IsZReport);
        Assert.Equal(xml, XmlConvertor.Serialize((ZReportContent)read));
    }
}
