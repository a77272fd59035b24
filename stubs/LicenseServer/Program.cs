// Stand-in for the licence server (both APIs the code calls: /api/SideRequest/* and /api/SyvaVioLicense/*).
// No licence can be had here, so it refuses every request: 403 with a plain-text reason, which the
// Web API's HTTP services pass on to their callers.
LicenseServer.Build(args).Run();

public static class LicenseServer
{
    public const string Refusal = "Licence server stand-in: every request is refused.";

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.Create(args);
        app.Map("/{**path}", () => Results.Text(Refusal, statusCode: StatusCodes.Status403Forbidden));
        return app;
    }
}
