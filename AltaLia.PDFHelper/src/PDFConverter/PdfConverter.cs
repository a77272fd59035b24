using DinkToPdf;
using DinkToPdf.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GlobalSettings = DinkToPdf.GlobalSettings;
using Microsoft.Extensions.Logging;
using AltaLia.PDFHelper.Models;

namespace AltaLia.PDFHelper.PDFConverter
{
    /// <summary>
    /// Converts to PDF using https://github.com/rdvojmoc/DinkToPdf
    /// </summary>
    public class PdfConverter : IPdfConverter
    {
        
        /// <summary>
        /// Injected into constructor
        /// </summary>
        private readonly IConverter _converter;
        private readonly ILogger _logger;
        /// <summary>
        /// Path to default stylesheet
        /// Current solution can not work without this files
        /// Do not remove it from project
        /// </summary>
        private readonly string _defaultStyleSheet;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="converter"></param>
        public PdfConverter(ILoggerFactory loggerFactory, IConverter converter)
        {
            _converter = converter;

            // The logger category is a fixed name rather than the class type.
            _logger = loggerFactory
                .CreateLogger("GetHtmlTemplates");

            // Resolved once from the application base directory, so the CSS file has to be copied
            // there with the build.
            _defaultStyleSheet =
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "DocumentsTemplates",
                    "basic_document_styles.css");
        }

        public PdfFileInfo Convert(string fileName, string template)
        {
            try
            {
                // One template becomes a one-item list, so the PDF always holds a single HTML
                // object.
                var arrayOfBytes = CreatePdf(new List<string> { template }, fileName);
                return new PdfFileInfo
                {
                    Name = fileName,
                    Data = arrayOfBytes
                };
            }
            catch (Exception ex)
            {
                // The exception goes as a format argument, not as the exception parameter, so the
                // message text is logged but the stack trace may not be attached.
                _logger.LogError($"Error = {ex.Message}", ex);
                // Any failure, including a null template or a converter error, gives null instead
                // of throwing, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        /// Create PDF from HTML string
        /// </summary>
        /// <param name="htmls">Collection of HTML strings</param>
        /// <param name="fileName">The output PDF file name</param>
        /// <param name="styleSheetPath">The stylesheet path which will be used in pdf. Default value is in current library</param>
        /// <param name="height">The PDF height in mm. A4 = 297mm</param>
        /// <param name="width">The PDF width in mm. A4 = 210mm</param>
        /// <returns>The bytes array of PDF file</returns>
        private byte[] CreatePdf(IEnumerable<string> htmls, 
            string fileName, 
            string styleSheetPath = "", 
            int height = 297, 
            int width = 210)
        {
            var globalSettings = new GlobalSettings
            {
                Orientation = Orientation.Portrait,
                PaperSize = new PechkinPaperSize(string.Format("{0}mm", width), string.Format("{0}mm", height)),
                DocumentTitle = fileName,
                Margins =
                {
                    Left = 10,
                    Right = 10,
                    Bottom = 10,
                    Top = 10,
                    Unit = Unit.Millimeters,
                },
                DPI = 96,
                Outline = true,
                UseCompression = false
            };
            
            // Every HTML string gets the same stylesheet; a null, empty or blank path falls back
            // to the default file, which must exist under the output directory.
            var objectSettingsSetting = htmls.Select(html => new ObjectSettings
            {
                IncludeInOutline = true,
                HtmlContent = html,
                WebSettings =
                {
                    UserStyleSheet = string.IsNullOrWhiteSpace(styleSheetPath) ? _defaultStyleSheet : styleSheetPath,
                    DefaultEncoding = "UTF-8"
                }
            }).ToList();

            var pdfDocument = new HtmlToPdfDocument
            {
                GlobalSettings = globalSettings
            };
            
            pdfDocument.Objects.AddRange(objectSettingsSetting);

            // The PDF is produced only here; a missing stylesheet or a bad HTML string surfaces as
            // an exception or a failed result from the converter.
            return _converter.Convert(pdfDocument);
        }
    }
}
