/*
 * Entry point that builds a generic host running the ASP.NET Core web app, with Serilog configured
 * from the app's configuration, then blocks in Run until the host shuts down.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Serilog;

namespace Renrevel.ServiceUpdater
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var isService = args.Contains("--service");

            var hostBuilder = CreateHostBuilder(args);
            if (isService)
            {
                // With --service the working directory is moved to the executable's folder, so
                // relative file paths used later resolve next to the binary rather than in the
                // directory the service manager started it in.
                var pathToContentRoot = Process.GetCurrentProcess().MainModule.FileName;
                var currentDirectory = Path.GetDirectoryName(pathToContentRoot);
                Directory.SetCurrentDirectory(currentDirectory);

                hostBuilder.UseWindowsService();
            }

            var host = hostBuilder.Build();
            host.Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureWebHostDefaults(webBuilder => { webBuilder.UseStartup<Startup>(); })
                .UseSerilog((x, y) => y.ReadFrom.Configuration(x.Configuration));
    }
}
