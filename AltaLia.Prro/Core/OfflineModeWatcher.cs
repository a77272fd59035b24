namespace AltaLia.Prro.Core;

/// <summary>
/// Whether the tax service's fiscal server is offline: it is asked for its state (the "ServerState"
/// command, sent unsigned) at {FiscalServerUrl}/cmd; no answer or a refusal counts as offline.
/// </summary>
public static class OfflineModeWatcher
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// The setting "FiscalServer:Url", given at start.
    /// </summary>
    public static string FiscalServerUrl { get; set; }

    public static async Task<bool> GetCurrentState()
    {
        try
        {
            using var response = await Http.PostAsync($"{FiscalServerUrl?.TrimEnd('/')}/cmd", new StringContent("{\"Command\":\"ServerState\"}"));
            return !response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return true;
        }
    }
}
