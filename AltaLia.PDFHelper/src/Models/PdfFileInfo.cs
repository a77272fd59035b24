/*
 * Pairs a PDF's name with its raw bytes.
 */
using System;

namespace AltaLia.PDFHelper.Models
{
    public class PdfFileInfo
    {
        public string Name { get; set; }

        public byte[] Data { get; set; }

        public string ToPdf()
        {
            // Null Data makes Convert.ToBase64String throw ArgumentNullException.
            return "data:application/pdf;base64," + Convert.ToBase64String(Data);
        }
    }
}
