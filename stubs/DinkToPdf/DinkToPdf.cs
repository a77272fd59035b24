// Stand-in for the DinkToPdf package (not served by the registry here): only the members that
// 012 PdfConverter uses. The conversion itself is handed on to Debian's wkhtmltopdf program.
using System.Diagnostics;
using System.Globalization;
using DinkToPdf.Contracts;

namespace DinkToPdf.Contracts
{
    public interface IDocument
    {
    }

    public interface IConverter
    {
        byte[] Convert(IDocument document);
    }
}

namespace DinkToPdf
{
    public enum Orientation { Portrait, Landscape }

    public enum Unit { Millimeters }

    public class PechkinPaperSize
    {
        public PechkinPaperSize(string width, string height)
        {
            Width = width;
            Height = height;
        }

        public string Width { get; }
        public string Height { get; }
    }

    public class MarginSettings
    {
        public double? Left { get; set; }
        public double? Right { get; set; }
        public double? Top { get; set; }
        public double? Bottom { get; set; }
        public Unit Unit { get; set; }
    }

    public class GlobalSettings
    {
        public Orientation? Orientation { get; set; }
        public PechkinPaperSize PaperSize { get; set; }
        public string DocumentTitle { get; set; }
        public MarginSettings Margins { get; set; } = new MarginSettings();
        public int? DPI { get; set; }
        public bool? Outline { get; set; }
        public bool? UseCompression { get; set; }
    }

    public class WebSettings
    {
        public string UserStyleSheet { get; set; }
        public string DefaultEncoding { get; set; }
    }

    public class ObjectSettings
    {
        public bool? IncludeInOutline { get; set; }
        public string HtmlContent { get; set; }
        public WebSettings WebSettings { get; set; } = new WebSettings();
    }

    public class HtmlToPdfDocument : IDocument
    {
        public GlobalSettings GlobalSettings { get; set; } = new GlobalSettings();
        public List<ObjectSettings> Objects { get; } = new List<ObjectSettings>();
    }

    /// <summary>
    /// Runs wkhtmltopdf with the document's settings and returns the PDF bytes.
    /// </summary>
    public class WkHtmlToPdfConverter : IConverter
    {
        /// <summary>
        /// This stub starts the wkhtmltopdf program once per call, with each object's HTML written
        /// to a temporary folder, and throws InvalidOperationException when no PDF is produced;
        /// DinkToPdf instead drives the wkhtmltox library inside the process.
        /// </summary>
        public byte[] Convert(IDocument document)
        {
            var doc = (HtmlToPdfDocument)document;
            var settings = doc.GlobalSettings;
            var folder = Directory.CreateTempSubdirectory("pdf").FullName;
            try
            {
                var args = new List<string> { "--quiet" };
                if (settings.Orientation != null)
                    args.AddRange(new[] { "--orientation", settings.Orientation.ToString() });
                if (settings.PaperSize != null)
                    args.AddRange(new[] { "--page-width", settings.PaperSize.Width, "--page-height", settings.PaperSize.Height });
                if (!string.IsNullOrEmpty(settings.DocumentTitle))
                    args.AddRange(new[] { "--title", settings.DocumentTitle });
                AddMargin(args, "--margin-left", settings.Margins.Left);
                AddMargin(args, "--margin-right", settings.Margins.Right);
                AddMargin(args, "--margin-top", settings.Margins.Top);
                AddMargin(args, "--margin-bottom", settings.Margins.Bottom);
                if (settings.DPI != null)
                    args.AddRange(new[] { "--dpi", settings.DPI.ToString() });
                args.Add(settings.Outline == true ? "--outline" : "--no-outline");
                if (settings.UseCompression == false)
                    args.Add("--no-pdf-compression");

                for (var i = 0; i < doc.Objects.Count; i++)
                {
                    var item = doc.Objects[i];
                    var page = Path.Combine(folder, $"{i}.html");
                    File.WriteAllText(page, item.HtmlContent);
                    args.Add(page);
                    if (item.IncludeInOutline == false)
                        args.Add("--exclude-from-outline");
                    if (!string.IsNullOrEmpty(item.WebSettings.DefaultEncoding))
                        args.AddRange(new[] { "--encoding", item.WebSettings.DefaultEncoding });
                    if (File.Exists(item.WebSettings.UserStyleSheet))
                        args.AddRange(new[] { "--user-style-sheet", item.WebSettings.UserStyleSheet });
                }

                var output = Path.Combine(folder, "out.pdf");
                args.Add(output);

                var startInfo = new ProcessStartInfo("wkhtmltopdf") { RedirectStandardError = true };
                args.ForEach(startInfo.ArgumentList.Add);
                using var process = Process.Start(startInfo);
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (!File.Exists(output))
                    throw new InvalidOperationException($"wkhtmltopdf failed ({process.ExitCode}): {error}");
                return File.ReadAllBytes(output);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The stub always appends mm and never reads MarginSettings.Unit; its Unit enum has only
        /// Millimeters, while DinkToPdf's Unit also offers inches and centimeters.
        /// </summary>
        private static void AddMargin(List<string> args, string name, double? value)
        {
            if (value != null)
                args.AddRange(new[] { name, value.Value.ToString(CultureInfo.InvariantCulture) + "mm" });
        }
    }
}
