using System.Data;
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Dapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Renrevel.ServiceUpdater.Helper;
using Xunit;

namespace AltaLia.EReceipt.Tests.Updater;

/// <summary>
/// The updater (003) through its own Program, against update files served by an in-process Kestrel on
/// 127.0.0.1. Its database is ServiceUpdater.db in the working directory, removed before each test.
/// Runs after and apart from the other classes: 004's SqLiteRepository sets Dapper's type handlers for the
/// whole process (DateTime as Unix milliseconds), which the updater, a program of its own, never has, so
/// Dapper's own DateTime handling is put back before each test.
/// </summary>
[CollectionDefinition(nameof(UpdateControllerTests), DisableParallelization = true)]
[Collection(nameof(UpdateControllerTests))]
public sealed class UpdateControllerTests : IAsyncLifetime
{
    private readonly string _root = Directory.CreateTempSubdirectory("updater-").FullName;
    private readonly Dictionary<string, string?> _settings = new();
    private WebApplication _updateServer = null!;
    private WebApplicationFactory<Renrevel.ServiceUpdater.Program>? _factory;

    private string Path(params string[] parts) => System.IO.Path.Combine([_root, .. parts]);
    private string Installed => File.ReadAllText(Path("project", "API", "app.txt"));

    public async Task InitializeAsync()
    {
        // Clearing every handler and mapping DateTime to DbType.DateTime restores Dapper's default
        // DateTime handling for the whole process.
        SqlMapper.ResetTypeHandlers();
        SqlMapper.AddTypeMap(typeof(DateTime), DbType.DateTime);
        // Deleting the file gives each test an empty updater database; File.Delete does nothing
        // when the file is absent.
        File.Delete("ServiceUpdater.db");
        WriteApi(Path("project", "API"), "1.0.0.0");
        Directory.CreateDirectory(Path("files"));

        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the OS pick a free port, and the real address is read back from Urls after
        // StartAsync.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _updateServer = builder.Build();
        // Only the files folder is served, so version.json, hashsum.json and the zips that
        // PublishUpdate writes sit at the server root.
        _updateServer.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path("files")) });
        await _updateServer.StartAsync();

        // Every folder the updater uses lies under _root, so the recursive delete in DisposeAsync
        // removes all of them.
        _settings["AppConfigs:ProjectPath"] = Path("project");
        _settings["AppConfigs:BackUpPath"] = Path("backup");
        _settings["AppConfigs:DownloadFolder"] = Path("download");
        _settings["HttpServer:Url"] = _updateServer.Urls.First();
    }

    public async Task DisposeAsync()
    {
        _factory?.Dispose();
        await _updateServer.DisposeAsync();
        Directory.Delete(_root, true);
    }

    private HttpClient Client()
    {
        // The factory is built on the first request and reused afterwards, so every request in a
        // test reaches one updater host and shares its in-memory state, such as the update that
        // CancelUpdate stops.
        _factory ??= new WebApplicationFactory<Renrevel.ServiceUpdater.Program>().WithWebHostBuilder(b =>
            b.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(_settings)));
        return _factory.CreateClient();
    }

    private async Task<string> Post(string action, string body = "{}")
    {
        // The body is read whatever the status code, so the tests compare the raw text, for
        // example "true" or "false".
        var response = await Client().PostAsync("/api/Update/" + action, new StringContent(body, Encoding.UTF8, "application/json"));
        return await response.Content.ReadAsStringAsync();
    }

    private Task<string> Get(string action) => Client().GetStringAsync("/api/Update/" + action);

    private static void WriteApi(string folder, string version)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(System.IO.Path.Combine(folder, "app.txt"), version);
    }

    /// <summary>A zip laid out as the project folder (API/app.txt) holding the version.</summary>
    private string MakeZip(string version, string folder)
    {
        // The zip's root holds API/app.txt, the same layout as the project folder written in
        // InitializeAsync.
        WriteApi(Path("package", version, "API"), version);
        Directory.CreateDirectory(folder);
        var zip = System.IO.Path.Combine(folder, version + ".zip");
        ZipFile.CreateFromDirectory(Path("package", version), zip);
        return zip;
    }

    private void PublishUpdate(string version, bool wrongHash = false)
    {
        var zip = MakeZip(version, Path("files"));
        // Sixty-four zeros have the length of a SHA-256 hex string, which Convert.ToHexString
        // gives in upper case, but they do not equal the zip's real hash.
        var hash = wrongHash ? new string('0', 64) : Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(zip)));
        // The Linux and Windows entries carry the same version and hash, so the outcome does not
        // depend on which pair the updater reads.
        File.WriteAllText(Path("files", "version.json"), $"{{\"UpdateTo\":\"{version}\",\"LinuxUpdateTo\":\"{version}\"}}");
        File.WriteAllText(Path("files", "hashsum.json"), $"{{\"LinuxHashSum\":\"{hash}\",\"WindowsHashSum\":\"{hash}\"}}");
    }

    /// <summary>Runs the test with a managed service, started on the systemctl stand-in.</summary>
    private async Task WithService(Func<string, Task> test)
    {
        // Named per test process: the unit file and the stand-in's state are machine-wide, and other test runs may run at once.
        var unit = $"renrevel-updater-test-{Environment.ProcessId}.service";
        // ExecStart runs sleep 300, which keeps the unit active for the length of a test; writing
        // this file needs write access to /etc/systemd/system.
        File.WriteAllText("/etc/systemd/system/" + unit, "[Service]\nExecStart=/bin/sleep 300\n");
        try
        {
            ShellHelper.Bash($"sudo systemctl start {unit}");
            _settings["AppConfigs:ServicesNames:0"] = unit;
            await test(unit);
        }
        finally
        {
            ShellHelper.Bash($"sudo systemctl stop {unit}");
            File.Delete("/etc/systemd/system/" + unit);
        }
    }

    private static string IsActive(string unit) => ShellHelper.Bash($"sudo systemctl is-active {unit}").Trim();

    [Fact]
    public Task UpdateServices_InstallsNewVersion_StoppingAndStartingTheService() => WithService(async unit =>
    {
        PublishUpdate("1.1.0.0");
        // The name is unique per process; for process id 4242 it is "sleep 299.4242", and [6..]
        // drops "sleep " so that sleep gets "299.4242" and runs for about five minutes unless it
        // is stopped.
        var processName = "sleep 299." + Environment.ProcessId;
        using var process = Process.Start("sleep", processName[6..]);
        _settings["AppConfigs:ProcessesNames:0"] = processName;

        Assert.Equal("true", await Post("UpdateServices"));

        Assert.Equal("1.1.0.0", Installed);
        Assert.Equal("1.1.0.0", await Get("GetCurrentVersion"));
        Assert.Equal("active", IsActive(unit));
        // The process named under ProcessesNames has ended, which shows the update stopped it.
        Assert.True(process.HasExited);
    });

    [Fact]
    public async Task UpdateServices_RefusesDownloadWhoseHashDoesNotMatch()
    {
        PublishUpdate("1.1.0.0", wrongHash: true);

        Assert.Equal("false", await Post("UpdateServices"));

        Assert.Equal("1.0.0.0", Installed);
        // After the hash mismatch, no extracted download/zip folder is left behind.
        Assert.False(Directory.Exists(Path("download", "zip")));
    }

    [Fact]
    public async Task UpdateWithoutDownload_InstallsZipAlreadyDownloaded_AndKeepsBackup()
    {
        MakeZip("1.1.0.0", Path("download", "zip"));

        Assert.Equal("true", await Post("UpdateWithoutDownload", "{\"UpdateVersion\":\"1.1.0.0\"}"));

        Assert.Equal("1.1.0.0", Installed);
        // The replaced version is kept as backup/zip/API/<old version>.zip.
        Assert.True(File.Exists(Path("backup", "zip", "API", "1.0.0.0.zip")));
    }

    [Fact]
    public async Task RestoreServices_BringsBackTheBackup()
    {
        Directory.CreateDirectory(Path("backup", "zip", "API"));
        ZipFile.CreateFromDirectory(Path("project", "API"), Path("backup", "zip", "API", "1.0.0.0.zip"));
        WriteApi(Path("project", "API"), "1.1.0.0");
        PublishUpdate("1.1.0.0");

        Assert.Equal("true", await Post("RestoreServices", "{\"CurrentVersion\":\"1.0.0.0\"}"));

        Assert.Equal("1.0.0.0", Installed);
    }

    [Fact]
    public Task CancelUpdate_StopsRunningUpdate_AndRestoresOldVersionAndService() => WithService(async unit =>
    {
        PublishUpdate("1.1.0.0");
        // The request is not awaited, so the update runs while the loop polls for up to 600 × 50
        // ms = 30 s until the unit is no longer active, meaning the updater has stopped it partway
        // through the job.
        var update = Post("UpdateServices");
        for (var i = 0; i < 600 && IsActive(unit) == "active"; i++) await Task.Delay(50);

        Assert.Equal("true", await Post("CancelUpdate"));
        // The cancelled update answers false, and the old version and the running service are both
        // back.
        Assert.Equal("false", await update);
        Assert.Equal("1.0.0.0", Installed);
        Assert.Equal("active", IsActive(unit));
    });

    [Fact]
    public Task RestoreServices_IsRefusedWhileAnUpdateRuns_AndTheUpdaterStaysBusy() => WithService(async unit =>
    {
        PublishUpdate("1.1.0.0");
        // As in the cancel test, the wait ends once the updater has stopped the service and the
        // job is underway.
        var update = Post("UpdateServices");
        for (var i = 0; i < 600 && IsActive(unit) == "active"; i++) await Task.Delay(50);

        Assert.Equal("false", await Post("RestoreServices", "{\"CurrentVersion\":\"1.0.0.0\"}"));
        // "1" is the busy status, in contrast to the "0" that an idle updater reports.
        Assert.Equal("1", await Get("GetStatus"));
        Assert.Equal("true", await update);
        Assert.Equal("1.1.0.0", Installed);
    });

    [Fact]
    public async Task GetStatus_IsFreeWhenIdle() => Assert.Equal("0", await Get("GetStatus"));

    [Fact]
    public async Task IsHttpAvailable_AnswersTrue() => Assert.Equal("true", await Post("IsHttpAvailable"));

    [Fact]
    public async Task GetLastVersion_ReadsVersionFileOfUpdateServer()
    {
        PublishUpdate("1.2.0.0");

        Assert.Equal("1.2.0.0", await Get("GetLastVersion"));
    }

    [Fact]
    public async Task GetCurrentVersion_IsConfiguredVersionBeforeAnyJob() =>
        Assert.Equal("1.0.0.0", await Get("GetCurrentVersion"));
}
