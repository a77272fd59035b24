/*
 * Builds PdfFileInfo documents under a given file name: cashier and Prro forms asynchronously, and
 * a ticket from a string synchronously.
 */
using AltaLia.Prro.Documents.Internal.Models.XmlForms.Body;
using AltaLia.PDFHelper.Models;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Utils
{
    public interface IDocumentsGenerator
    {
        Task<PdfFileInfo> GetCashierForm(RegisterCashierBody data, string fileName);
        PdfFileInfo GetTicket(string data, string fileName);

        Task<PdfFileInfo> GetPrroForm(RegisterPrroBody data, string fileName);
    }
}
