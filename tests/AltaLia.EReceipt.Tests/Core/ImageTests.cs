/*
 * Renders a fixed sale receipt and a Z report into HTML through ReceiptJpgBuilder and
 * ReportBuilder, then into JPEG bytes through WkhtmltoxWrapper. It checks the HTML for unfilled
 * template fields and the bytes for the JPEG start marker. A refund's HTML is checked for its
 * refund heading. The registration forms go through DocumentsGenerator with FormHtml as the PDF
 * converter, so the test reads the exact HTML the generator would have converted.
 */
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.Utils;
using AltaLia.PDFHelper.Models;
using AltaLia.PDFHelper.PDFConverter;
using AltaLia.Prro.Documents.Internal.Models.XmlForms.Body;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Shift;
using Microsoft.Extensions.Logging.Abstractions;

using Xunit;

namespace AltaLia.EReceipt.Tests.Core
{
    // Receipt and report images through the templates beside the binaries and Debian's wkhtmltoimage.
    public class ImageTests
    {
        /// <summary>
        /// Header and footer lines shared by every rendered document.
        /// </summary>
        private static readonly StoreSettingsModel Settings = new() { HeaderLines = "Магазин", FooterLines = "Дякуємо за покупку" };

        /// <summary>
        /// One sale of two loaves at 15 each, 30 in total, under VAT letter А with 5 of tax, paid
        /// 50 in cash with 20 change. The refund reuses its body, and the Z report takes it as its
        /// receipt list.
        /// </summary>
        private static readonly ReceiptBase Sale = new()
        {
            Head = new ReceiptHead
            {
                DocumentType = DocumentType.SaleGoods, DocumentSubType = CheckDocumentSubType.CheckGoods, Tin = "12345678",
                OrganizationName = "ТОВ Тест", PointName = "Магазин", PointAddress = "Київ", Date = DateTime.Today, Time = DateTime.Now,
                FiscalNumber = "1001", FiscalrroNumber = 4000000001, CashierName = "Іваненко Іван"
            },
            Total = new ReceiptTotal { TotalSum = 30m },
            Body = new List<ReceiptBodyItem> { new() { Name = "Хліб", Amount = 2, Price = 15, Cost = 30, Letters = "А" } },
            Tax = new List<ReceiptTaxItem> { new() { Name = "ПДВ", Letter = "А", Percent = 20, Sum = 5 } },
            Pay = new List<ReceiptPayItem> { new() { Name = "ГОТІВКА", Sum = 30, Provided = 50, Remains = 20 } }
        };

        [Fact]
        public void Receipt_IsRenderedToJpeg()
        {
            var html = new ReceiptJpgBuilder().BuildReceipt(new ReceiptExtended { Receipt = Sale }, Settings, PaperWidth.Width80, "ЄДРПОУ");

            var image = WkhtmltoxWrapper.CreateImage(PaperWidth.Width80, html, NullLogger.Instance);

            // Any leftover {Name} token means a template placeholder was not replaced.
            Assert.DoesNotMatch(@"\{[A-Za-z]+\}", html);
            // JPEG data starts with FF D8 FF, so this checks that the converter produced an image
            // and not empty or other output.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, image.Take(3));
        }

        [Fact]
        public void Refund_IsMarkedAsARefundOnItsImage()
        {
            // The ReturnGoods subtype and a RefundNumber mark the receipt as a refund. Only the
            // head and body are set because only the heading line is checked.
            var refund = new ReceiptBase
            {
                Head = new ReceiptHead { DocumentType = DocumentType.SaleGoods, DocumentSubType = CheckDocumentSubType.ReturnGoods, RefundNumber = "1001" },
                Body = Sale.Body
            };

            var html = new ReceiptJpgBuilder().BuildReceipt(new ReceiptExtended { Receipt = refund }, Settings, PaperWidth.Width80, "ЄДРПОУ");

            // The heading, "refund by receipt No. 1001", is built from RefundNumber.
            Assert.Contains("ПОВЕРНЕННЯ ЗА ЧЕКОМ № 1001", html);
        }

        /// <summary>Keeps the HTML that would be converted.</summary>
        private sealed class FormHtml : IPdfConverter
        {
            /// <summary>
            /// Holds the last template passed to Convert. It starts empty, so a test fails cleanly
            /// if Convert is never called.
            /// </summary>
            public string Html = string.Empty;

            public PdfFileInfo Convert(string fileName, string template)
            {
                Html = template;
                // The returned file info is never read, so an empty one is enough.
                return new PdfFileInfo();
            }
        }

        [Fact]
        public async Task RegistrationForms_ListTheCashiersAndTheRegister_AndTickTheSignersType()
        {
            var cashierForm = new FormHtml();
            var prroForm = new FormHtml();

            // The second cashier's name contains angle brackets, to show that names are
            // HTML-escaped in the form.
            await new DocumentsGenerator(cashierForm).GetCashierForm(new RegisterCashierBody
            {
                SignerChoiceType = SubscriberType.Entities,
                Cashiers = [new CashierModel { ResponsiblePersonName = "Коваль Олена", ResponsiblePersonTaxNumber = "2345678901" }, new CashierModel { ResponsiblePersonName = "Бондар <Іван>" }]
            }, "1");
            await new DocumentsGenerator(prroForm).GetPrroForm(new RegisterPrroBody
            {
                SignerChoiceType = SignerType.Individual, UnitAddress = "Київ", CheckoutName = "Каса 3", PrroLocalNumber = 3, PrroFiscalNumber = 4000000003
            }, "1");

            Assert.Contains("Коваль Олена, податковий номер: 2345678901", cashierForm.Html);
            Assert.Contains("Бондар &lt;Іван&gt;", cashierForm.Html);
            // Entities ticks the legal-entity box and leaves the individual one clear. The PRRO
            // form below shows the reverse for SignerType.Individual.
            Assert.Contains("<input type=\"checkbox\" checked> юридична особа &nbsp; <input type=\"checkbox\" > фізична особа", cashierForm.Html);
            Assert.Contains("ПРРО: Каса 3, локальний номер: 3, фіскальний номер: 4000000003", prroForm.Html);
            Assert.Contains("<input type=\"checkbox\" > юридична особа &nbsp; <input type=\"checkbox\" checked> фізична особа", prroForm.Html);
        }

        [Fact]
        public void ZReport_IsRenderedToJpeg()
        {
            var report = new ZReportContent
            {
                Head = new ZReportHead { Tin = "12345678", FiscalNumber = "1002", FiscalrroNumber = 4000000001, Date = DateTime.Today, Time = DateTime.Now },
                Sales = new ZReportPay
                {
                    Sum = 30, OrdersCount = 1, PayForms = new List<ZReportPayForm> { new() { Code = 0, Name = "ГОТІВКА", Sum = 30 } },
                    Taxes = new List<ZReportTax> { new() { Name = "ПДВ", Letter = "А", Percent = 20, SourceSum = 30, Sum = 5 } }
                }
            };
            var shift = new ShiftEntity { ShiftId = 1, OpenedAt = DateTime.Today, InitialBalance = 100 };

            var html = new ReportBuilder().BuildReport(report, shift, new List<ReceiptBase> { Sale }, Settings, PaperWidth.Width80, true, "ЄДРПОУ");
            var image = WkhtmltoxWrapper.CreateImage(PaperWidth.Width80, html, NullLogger.Instance);

            Assert.DoesNotMatch(@"\{[A-Za-z]+\}", html);
            // 130.00 matches the shift's initial balance of 100 plus the 30 the one sale took in
            // cash.
            Assert.Contains("130.00", html);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, image.Take(3));
        }
    }
}
