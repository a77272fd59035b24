/*
 * Starts the Blazor Server UI. It builds the host, registers Razor Pages under /src/Pages, the
 * Blazor circuit services and the UI's own services through AddUiServices, then sets up the
 * request pipeline and runs. Requests pass through the exception handler, static files and routing
 * before the Blazor hub, the Razor pages and the fallback to _Host.
 */
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Microsoft.AspNetCore.Components.Authorization;
using AltaLia.EReceipt.WebUI;
using Toolbelt.Blazor.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's and the component libraries' files also when the UI is not published.
builder.WebHost.UseStaticWebAssets();

// The root is moved to /src/Pages, so page paths such as "/_Host" and "/Error" resolve inside that
// folder.
builder.Services.AddRazorPages(options => options.RootDirectory = "/src/Pages");
// Registers the circuit services the components run on; MapBlazorHub below depends on them.
builder.Services.AddServerSideBlazor();
builder.Services.AddUiServices(builder.Configuration);

var app = builder.Build();

// Comes first so an unhandled exception anywhere after it re-runs the request at /Error.
app.UseExceptionHandler("/Error");
// Files in wwwroot are answered here and never reach endpoint matching.
app.UseStaticFiles();
app.UseRouting();
app.MapBlazorHub();
app.MapRazorPages();
// Any path that no file, hub or page matches gets _Host, which starts the Blazor app, so the app's
// own routes work on reload.
app.MapFallbackToPage("/_Host");

app.Run();

namespace AltaLia.EReceipt.WebUI
{
    /// <summary>
    /// Holds the extension, so the host and any other caller register the same set.
    /// </summary>
    public static class UiServices
    {
        /// <summary>The UI's own services, as its components are joined to them (the tests use the same).</summary>
        public static void AddUiServices(this IServiceCollection services, IConfiguration configuration)
        {
            // IStringLocalizer<App>, as the pages inject it, reads its texts from the Resources
            // folder.
            services.AddLocalization(options => options.ResourcesPath = "Resources");
            // Only the core authorization services; the state they check comes from
            // CustomAuthStateProvider registered below.
            services.AddAuthorizationCore();
            // Adds the interceptor services; only the "client" HttpClient is hooked to them, and
            // "update" is not.
            services.AddHttpClientInterceptor();
            // "client" is the Web API, "update" the service updater.
            services.AddHttpClient("client", client => client.BaseAddress = new Uri(configuration["ApiUrl"]!))
                .AddHttpClientInterceptor();
            // The updater answers a bare string as text/plain unless JSON is asked for; its callers read JSON.
            services.AddHttpClient("update", client =>
            {
                // The lambda runs when a client is created, so a missing UpdaterUrl (or ApiUrl)
                // fails with an exception then, not at startup.
                client.BaseAddress = new Uri(configuration["UpdaterUrl"]!);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            });

            // Scoped in Blazor Server means one instance per circuit, so each connected user gets
            // his own services.
            services.AddScoped<AuthenticationStateProvider, CustomAuthStateProvider>();
            services.AddScoped<IErrorMessageHandlingService, ErrorMessageHandlingService>();
            services.AddScoped<ICertificateService, CertificateService>();
            services.AddScoped<ICertificateStateService, CertificateStateService>();
            services.AddScoped<ICheckOnlineService, CheckOnlineService>();
            services.AddScoped<ICheckOutService, CheckOutService>();
            services.AddScoped<IMessageSenderService, MessageSenderService>();
            services.AddScoped<IPRROService, PRROService>();
            services.AddScoped<IReceiptService, ReceiptService>();
            services.AddScoped<IReportService, ReportService>();
            services.AddScoped<IStoreSettingsService, StoreSettingsService>();
            services.AddScoped<ISystemService, SystemService>();
            services.AddScoped<IUpdaterService, UpdaterService>();
            services.AddScoped<IUserService, UserService>();
            // These classes have no interface and are injected by their own type.
            services.AddScoped<CompaniesService>();
            services.AddScoped<SupportService>();
            services.AddScoped<ClipboardService>();
            services.AddScoped<AuthHttpService>();
            services.AddScoped<CertHttpService>();
            services.AddScoped<CertificateStateHttpService>();
            services.AddScoped<CheckOnlineHttpService>();
            services.AddScoped<CheckOutHttpService>();
            services.AddScoped<CompaniesHttpService>();
            services.AddScoped<DocumentsHttpService>();
            services.AddScoped<InterceptorHttpService>();
            services.AddScoped<MessageSenderHttpService>();
            services.AddScoped<PRROHttpService>();
            services.AddScoped<ReceiptHttpService>();
            services.AddScoped<ReportHttpService>();
            services.AddScoped<StoreSettingsHttpService>();
            services.AddScoped<SupportHttpService>();
            services.AddScoped<SystemHttpService>();
            services.AddScoped<UpdateHttpService>();
            services.AddScoped<UserHttpService>();
        }
    }
}
