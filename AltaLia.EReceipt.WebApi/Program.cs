/*
 * Configures and starts the Web API host: Serilog writes daily log files, controllers are exposed
 * with Swagger and request examples, JWT bearer tokens authenticate callers, and Identity users
 * are backed by a custom store. Stateful helpers are singletons, among them the token storage, the
 * fiscal service factory, the offline-mode scheduler and the PDF converter. Storages and services
 * are transient, so each resolution gets a fresh instance. The main database is created before
 * app.Run starts serving requests. A Quartz hosted job clears logs daily.
 */
using System.Text;
using AltaLia.EReceipt.Classes;
using AltaLia.EReceipt.DataAccess;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.DataAccess.Repository.RestoreDataStorage;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.Services.HttpService;
using AltaLia.EReceipt.Services.Interfaces;
using AltaLia.EReceipt.Utils;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.EReceipt.WebApi.Examples;
using AltaLia.EReceipt.WebApi.Middleware;
using AltaLia.License.Validator.Interfaces;
using AltaLia.PDFHelper.PDFConverter;
using AltaLia.Prro.Core;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Services;
using DinkToPdf;
using DinkToPdf.Contracts;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;
using Quartz;
using Serilog;
using Swashbuckle.AspNetCore.Filters;

var builder = WebApplication.CreateBuilder(args);

// Logs go beside the binaries, in the folder ClearLogsJob empties.
builder.Host.UseSerilog((context, logger) => logger.ReadFrom.Configuration(context.Configuration)
    .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "Logs", "first_instance", "log-.txt"), rollingInterval: RollingInterval.Day, shared: true));

// The models mark required fields with [Required]; a property without it may be left out.
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.AddEndpointsApiExplorer();
// ExampleFilters, together with the next registration, lets the Swagger generator attach the
// example classes found in the assembly of CreateReceiptModelExample.
builder.Services.AddSwaggerGen(c => c.ExampleFilters());
builder.Services.AddSwaggerExamplesFromAssemblyOf<CreateReceiptModelExample>();

// The scheme, issuer, audience and key JwtTokenService signs its tokens with.
builder.Services.AddAuthentication("Bearer").AddJwtBearer("Bearer", options => options.TokenValidationParameters = new TokenValidationParameters
{
    ValidIssuer = "Renrevel.PRRO",
    ValidAudience = "Renrevel.PRRO",
    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("YOUR_JWT_SIGNING_KEY_PLACEHOLDER"))
});
builder.Services.AddAuthorization();
// Passwords keep the models' rules (length only): Identity's default composition rules would refuse what the forms accept.
builder.Services.AddIdentityCore<AppIdentityUser>(o => o.Password = new PasswordOptions { RequireDigit = false, RequireLowercase = false, RequireUppercase = false, RequireNonAlphanumeric = false })
    .AddUserStore<IdentityUserStorage>().AddDefaultTokenProviders();

// The configure delegate runs when a client of this name is created, not at startup, so a missing
// URL setting makes new Uri throw only at that point.
builder.Services.AddHttpClient("license", c => c.BaseAddress = new Uri(builder.Configuration["LicenseServer:Url"]!));
builder.Services.AddHttpClient("updater", c => c.BaseAddress = new Uri(builder.Configuration["Updater:Url"]!));
// Unlike the client URLs, this is read at once and stored in a static member, so
// OfflineModeWatcher gets it without DI; a missing key leaves it null.
OfflineModeWatcher.FiscalServerUrl = builder.Configuration["FiscalServer:Url"];

builder.Services.AddSingleton<InMemoryTokenStorage>();
builder.Services.AddSingleton<FiscalServiceFactory>();
builder.Services.AddSingleton<ISessionHelperService, AltaLia.License.Validator.Services.SessionHelperService>();
builder.Services.AddSingleton<ILoggerService, LoggerService>();
builder.Services.AddTransient<IProgramRegistrar, ProgramRegistrar>();
// One Quartz scheduler of a fixed name per process: offline mode is blocked when its time runs out and unblocked each month.
builder.Services.AddSingleton<IOfflineModeScheduler>(sp => new FiscalServerScheduler(sp.GetRequiredService<ILogger<FiscalServerScheduler>>(), new FiscalServerEventHandler()));
builder.Services.AddTransient<IServiceDocumentBuilder, ServiceDocumentBuilder>();
builder.Services.AddTransient<IPrroStorage, PrroSqLiteStorage>();
builder.Services.AddTransient<IDocumentStorage, DocumentsSqLiteStorage>();
builder.Services.AddTransient<ILicenseManagerHelper, LicenseManagerHelper>();
builder.Services.AddTransient<IMessageSenderService, MessageSenderService>();
builder.Services.AddTransient<IDocumentsGenerator, DocumentsGenerator>();
builder.Services.AddTransient<IPdfConverter, PdfConverter>();
// One converter instance is shared by every transient PdfConverter that depends on IConverter.
builder.Services.AddSingleton<IConverter, WkHtmlToPdfConverter>();
// Concrete classes are registered as themselves, each transient, so consumers inject the class
// itself rather than an interface.
foreach (var type in new[]
         {
             typeof(JwtTokenService), typeof(DatabaseEditor), typeof(CompaniesSqLiteStorage), typeof(StoreSettingsStorage),
             typeof(BackupFromHiPos3SqLiteStorage), typeof(BackupFromHiPOS4SqLiteStorage), typeof(LicenseHttpService),
             typeof(UpdaterHttpService), typeof(LicenseService), typeof(LicenseValidator), typeof(UsersExtraService),
             typeof(PrivateKeysService), typeof(CheckoutService), typeof(CompaniesService), typeof(RestoreService), typeof(ShiftExtraService),
             typeof(SupportSqLiteStorage), typeof(SupportService),
             typeof(ReceiptExtraService), typeof(ReceiptExtensionsStorage), typeof(ReportService), typeof(PeriodicReportService)
         })
    builder.Services.AddTransient(type);

// The job and the trigger share ClearLogsJob.Key, so the trigger fires that job once at startup
// and then every 24 hours.
builder.Services.AddQuartz(q => q.AddJob<ClearLogsJob>(ClearLogsJob.Key)
    .AddTrigger(t => t.ForJob(ClearLogsJob.Key).StartNow().WithSimpleSchedule(s => s.WithIntervalInHours(24).RepeatForever())));
// Runs the Quartz scheduler as a hosted service, so the trigger above only fires while the host is
// running.
builder.Services.AddQuartzHostedService();

var app = builder.Build();

// Awaited before the pipeline is built, so the main database exists before any request arrives;
// DatabaseEditor is transient, so this instance serves only this call.
await app.Services.GetRequiredService<DatabaseEditor>().CreateMainDatabase();

// Middleware runs in the order it is added, so this goes ahead of routing, authentication and
// authorization and wraps them.
app.UseCustomExceptionHandler();
app.UseSwagger();
app.UseSwaggerUI();
app.UseRouting();
// Authentication has to precede authorization so the bearer token is turned into a user before
// authorization checks run; both sit between UseRouting and MapControllers.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
