// Stand-in for the update server that the service updater (003) downloads from: serves the files of
// the folder named by the "Root" setting (version file, hash file, <version>.zip), with HTTP ranges.
// Start: dotnet run --project stubs/UpdateFiles -- --urls http://127.0.0.1:5071 --Root <folder>
using Microsoft.Extensions.FileProviders;

var app = WebApplication.Create(args);
var root = Path.GetFullPath(app.Configuration["Root"] ?? "wwwroot");
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(root), ServeUnknownFileTypes = true });
app.Run();
