/*
 * Converts a small HTML page through PdfConverter over DinkToPdf's WkHtmlToPdfConverter. It
 * expects the given file name back and data that opens with the PDF signature %PDF.
 */
using System.Text;
using AltaLia.PDFHelper.PDFConverter;
using DinkToPdf;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AltaLia.EReceipt.Tests.Libraries;

public class PdfConverterTests
{
    [Fact]
    public void HtmlBecomesPdf()
    {
        var converter = new PdfConverter(NullLoggerFactory.Instance, new WkHtmlToPdfConverter());

        var pdf = converter.Convert("form.pdf", "<html><body><h1>Заява</h1></body></html>");

        Assert.Equal("form.pdf", pdf.Name);
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf.Data, 0, 4));
    }
}
