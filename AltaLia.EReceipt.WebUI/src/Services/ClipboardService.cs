using Microsoft.JSInterop;

namespace AltaLia.EReceipt.WebUI.Services
{
    /// <summary>
    /// Exposes methods for invoking Clipboards APIs
    /// </summary>
    public class ClipboardService
    {
        //IJSRuntime are given by blazor and can be injected into our Service through constructor like any other dependency
        private readonly IJSRuntime _jsRuntime;

        /// <summary>
        /// Needs an IJSRuntime from a live circuit, since each call runs browser JavaScript.
        /// </summary>
        public ClipboardService(IJSRuntime jsRuntime)
        {
            this._jsRuntime = jsRuntime;
        }

        /// <summary>
        /// Returns the copied text
        /// </summary>
        public ValueTask<string> ReadTextAsync()
        {
            // The browser can refuse clipboard access, and the returned ValueTask then faults.
            return _jsRuntime.InvokeAsync<string>("navigator.clipboard.readText");
        }

        /// <summary>
        /// Copies text to the clipboard.
        /// </summary>
        public ValueTask WriteTextAsync(string text)
        {
            return _jsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
        }
    }
}
