using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;

namespace AltaLia.EReceipt.WebUI.Util
{
    public static class ProtectedLocalStorageExtensions
    {
        /// <summary>Removes what the UI keeps in the browser for the current company; the sign-in token stays.</summary>
        public static async Task ClearLocalStorageWithoutToken(this ProtectedLocalStorage storage)
        {
            await storage.DeleteAsync("FilterReceiptsModel");
            await storage.DeleteAsync("hardware_id");
        }
    }
}
