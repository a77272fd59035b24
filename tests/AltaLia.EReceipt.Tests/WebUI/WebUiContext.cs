/*
 * Builds a bUnit context from the UI's own service registrations and sends both named HTTP clients
 * to one in-process handler, FakeApi, which answers by route key and records each call. Protected
 * local storage sits on a dictionary behind an IJSRuntime, so the tokens and filters that tests
 * store are what the pages read back. The constructor registers two routes, and tests add their
 * own to Api.Routes before rendering. Static helpers build tokens, fill the sign-in form and read
 * request bodies inside route handlers.
 */
using System.Net;
using System.Net.Http.Json;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Shared;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>
/// The UI's services as the program joins them; the Web API is a handler answering the routes the
/// services call, and the browser's local storage a dictionary.
/// </summary>
public sealed class WebUiContext : BunitContext
{
    /// <summary>
    /// One handler per context; every call from either named client arrives here.
    /// </summary>
    public FakeApi Api { get; } = new();

    public WebUiContext()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiUrl"] = "http://api.test/", ["UpdaterUrl"] = "http://updater.test/", ["FiscalServerUrl"] = "http://fs.test/",
        }).Build();
        Services.AddUiServices(configuration);
        // Only the primary handler of the client and update clients is replaced, so their requests
        // reach Api instead of the network.
        Services.AddHttpClient("client").ConfigurePrimaryHttpMessageHandler(() => Api);
        Services.AddHttpClient("update").ConfigurePrimaryHttpMessageHandler(() => Api);
        // The ephemeral provider keeps its keys in memory, so protected values can be read back
        // only within this context.
        Services.AddSingleton(new ProtectedLocalStorage(new LocalStorage(), new EphemeralDataProtectionProvider()));
        Services.AddCascadingAuthenticationState();
        // bUnit puts a stand-in authorization service first; the UI's own (AddAuthorizationCore) replaces it.
        Services.AddTransient<IAuthorizationService, DefaultAuthorizationService>();
        // Loose mode gives default results to the JS calls the UI makes, such as PRRO.SaveAsFile,
        // while still recording them in JSInterop.Invocations.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Registers these answers up front so that no test has to register them.
        Api.Routes["GET api/System/IsNeedMoveFromSqLiteToMsSql"] = _ => (HttpStatusCode.OK, false);
        Api.Routes["GET api/Auth/Refresh/"] = _ => (HttpStatusCode.OK, Token());
    }

    /// <summary>
    /// Each call returns new random tokens valid for one hour; the names in it are what the header
    /// shows after sign-in.
    /// </summary>
    public static TokenModel Token(string role = "ADMIN") => new()
    {
        AccessToken = Guid.NewGuid().ToString(), RefreshToken = Guid.NewGuid().ToString(), TokenType = "Bearer",
        UserName = "admin@example.com", FirstName = "Олена", LastName = "Коваль", Role = role,
        Issued = DateTime.UtcNow, Expires = DateTime.UtcNow.AddHours(1),
    };

    public IRenderedComponent<MainLayout> RenderLayout(RenderFragment body) => Render<MainLayout>(p => p.Add(l => l.Body, body));

    public IRenderedComponent<MainLayout> RenderStartPage() =>
        RenderLayout(b => { b.OpenComponent<AltaLia.EReceipt.WebUI.Pages.Index>(0); b.CloseComponent(); });

    public static void SignIn(IRenderedComponent<MainLayout> page, string password)
    {
        page.WaitForElement("#username").Change("admin@example.com");
        page.Find("#password").Change(password);
        page.Find("form").Submit();
    }

    /// <summary>
    /// Reads the content synchronously, because route handlers run inside SendAsync and return a
    /// plain tuple.
    /// </summary>
    public static string Body(HttpRequestMessage request) => request.Content!.ReadAsStringAsync().Result;

    public ProtectedLocalStorage Storage => Services.GetRequiredService<ProtectedLocalStorage>();

    /// <summary>
    /// Error texts as the footer shows them (it clears each after two seconds, too soon to read it back).
    /// </summary>
    public List<string> ShownErrors()
    {
        var shown = new List<string>();
        var localizer = Services.GetRequiredService<IStringLocalizer<App>>();
        // Each raised key passes through the same localizer the UI uses, so when no translation
        // exists the key itself is what the list holds.
        Services.GetRequiredService<IErrorMessageHandlingService>().SendError += message => shown.Add(localizer[message]);
        return shown;
    }

    /// <summary>Answers "METHOD path" (path prefix) with a status and a JSON body; records each call.</summary>
    public sealed class FakeApi : HttpMessageHandler
    {
        public Dictionary<string, Func<HttpRequestMessage, (HttpStatusCode, object)>> Routes { get; } = new();
        public List<string> Calls { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Method plus path without the leading slash, for example "POST api/Auth/logout/",
            // which is the form that tests look for in Calls.
            var call = request.Method + " " + request.RequestUri!.AbsolutePath.TrimStart('/');
            // The lock guards the list when requests arrive at the same time.
            lock (Calls) Calls.Add(call);
            // Picks the first key that the call starts with, ignoring case; a key such as "GET
            // api/User/Get/" followed by an Id answers only that user.
            var route = Routes.Keys.FirstOrDefault(k => call.StartsWith(k, StringComparison.OrdinalIgnoreCase));
            // An unregistered call gets a 404 with an UnknownError body, in the API's error shape.
            var (status, body) = route == null
                ? (HttpStatusCode.NotFound, new Dictionary<string, string[]> { ["UnknownError"] = ["not found"] })
                : Routes[route](request);
            // Every body is written as JSON, strings and booleans included, so a string route
            // reaches the UI in quotes.
            return Task.FromResult(new HttpResponseMessage(status) { Content = JsonContent.Create(body) });
        }
    }

    private sealed class LocalStorage : IJSRuntime
    {
        private readonly Dictionary<string, string> _items = new();

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
            InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            // Each storage call passes the key first; setItem also passes the protected value
            // second.
            var key = (string)args![0]!;
            if (identifier == "localStorage.setItem") _items[key] = (string)args[1]!;
            if (identifier == "localStorage.removeItem") _items.Remove(key);
            // getItem returns the stored string; a missing key, or any other call, returns
            // default, which the tests read back as a null Value.
            return ValueTask.FromResult(identifier == "localStorage.getItem" && _items.TryGetValue(key, out var value) ? (TValue)(object)value : default!);
        }
    }
}
