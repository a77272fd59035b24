/*
 * Declares turning a template into a named PDF file result.
 */
using AltaLia.PDFHelper.Models;

namespace AltaLia.PDFHelper.PDFConverter
{
    public interface IPdfConverter
    {
        PdfFileInfo Convert(string fileName, string template);
    }
}
