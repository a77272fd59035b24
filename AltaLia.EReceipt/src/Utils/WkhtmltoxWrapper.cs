/*
 * Renders an HTML receipt to a JPEG byte array by writing it to a temporary HTML file in a
 * ReceiptTemplate folder under the application base directory, running the external wkhtmltoimage
 * tool on that file, and reading the resulting image back. The enum overload only converts the
 * paper width to pixels and hands off to the pixel overload. The pixel overload chooses a Windows
 * or Linux runner from the detected platform and throws on any other platform. Both runners block
 * until the tool exits, so the output file is read only after rendering has finished.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Enums;
using Microsoft.Win32;

namespace AltaLia.EReceipt.Utils
{
    public class WkhtmltoxWrapper
    {
        public static byte[] CreateImage(PaperWidth paperWidth, string htmlTemplate, ILogger logger)
        {
            // Defaults to 302 px for any width other than w80.
            var paperWidthPx = 302;
            switch (paperWidth)
            {
                case PaperWidth.Width53:
                    paperWidthPx = 302;
                    break;
                case PaperWidth.Width80:
                    paperWidthPx = 455;
                    break;
            }

            // The pixel width becomes the tool's --width argument in both runners, for example 455
            // for Width80.
            return CreateImage(paperWidthPx, htmlTemplate, logger);
        }

        public static byte[] CreateImage(int paperWidthPx, string htmlReceipt, ILogger logger)
        {
            // A fresh GUID per call keeps concurrent renders from sharing temp files.
            var fileGuid = Guid.NewGuid().ToString();
            var wkhtmlToImageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceiptTemplate");
            // CreateDirectory has no effect when the folder already exists, so it can run on every
            // render.
            Directory.CreateDirectory(wkhtmlToImageFolder);
            // The input and output files share the GUID prefix and differ only in suffix and
            // extension.
            var fileName = Path.Combine(wkhtmlToImageFolder, $"{fileGuid}TMP.html");
            var outputFileName = Path.Combine(wkhtmlToImageFolder, $"{fileGuid}OUTPUT.jpg");

            logger.LogDebug("Write temp to " + fileName);
            // File.WriteAllText writes UTF-8, which matches the --encoding utf-8 flag both runners
            // pass to the tool.
            File.WriteAllText(fileName, htmlReceipt);
            var osPlatform = PlatformExtensions.GetOperatingSystem();
            logger.LogDebug($"Platform: {osPlatform}");
            if (osPlatform == OSPlatform.Windows)
            {
                CreateImageWindows(paperWidthPx, fileName, outputFileName, logger);
            }
            else if (osPlatform == OSPlatform.Linux)
            {
                CreateImageLinux(paperWidthPx, fileName, outputFileName, logger);
            }
            else
            {
                throw new PlatformNotSupportedException("Only Windows or Linux");
            }

            // Throws if the tool produced no output; the temp files are then left in place.
            var imageBytes = File.ReadAllBytes(outputFileName);

            // The temp files are deleted only after the image bytes are held in memory.
            File.Delete(fileName);
            File.Delete(outputFileName);

            logger.LogDebug("Delete temp files");
            return imageBytes;
        }

        private static void CreateImageWindows(int width, string tmpFileName, string outputFileName, ILogger logger)
        {
            // The registry value wins; the Program Files path is used only when it is absent.
            var exePath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\wkhtmltopdf")?.GetValue("ImagePath")?.ToString();
            exePath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"wkhtmltopdf", @"bin", @"wkhtmltoimage.exe");
            // The arguments form a single string, so both paths are wrapped in quotes. The --allow
            // "." flag refers to the working directory, which is set below to the same
            // ReceiptTemplate folder.
            var args = $" --encoding utf-8 --quality 100 --width {width} --allow \".\" \"{tmpFileName}\" \"{outputFileName}\"";
            logger.LogDebug($"Run {exePath} {args}");
            var process = new Process
            {
                StartInfo =
                {
                    FileName = exePath,
                    Arguments = args,
                    WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceiptTemplate")
                }
            };
            // Waits for exit but never checks the exit code; failure shows only as a missing
            // output file.
            process.Start();
            // This blocks the calling thread until wkhtmltoimage exits.
            process.WaitForExit();
        }

        private static void CreateImageLinux(int width, string tmpFileName, string outputFileName, ILogger logger)
        {
            // The flags are the same as on Windows, but the executable is found by name through
            // the PATH instead of by a registry or install path.
            var args = new[] { "--encoding", "utf-8", "--quality", "100", "--width", width.ToString(), "--allow", ".", tmpFileName, outputFileName };
            logger.LogDebug("Execute: wkhtmltoimage " + string.Join(" ", args));
            var startInfo = new ProcessStartInfo
            {
                FileName = "wkhtmltoimage",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceiptTemplate")
            };
            // ArgumentList passes each value as one argument, so paths with spaces need no
            // quoting.
            foreach (var arg in args)
                startInfo.ArgumentList.Add(arg);
            var process = new Process
            {
                StartInfo = startInfo
            };
            process.Start();
            process.WaitForExit();
        }
    }
}
