using Microsoft.JSInterop;

namespace AltaLia.EReceipt.WebUI.Util
{
    /// <summary>Hands a file to the browser to be saved.</summary>
    public static class FileUtil
    {
        public static ValueTask SaveAs(IJSRuntime js, string fileName, byte[] data) =>
            js.InvokeVoidAsync("PRRO.SaveAsFile", fileName, Convert.ToBase64String(data));
    }
}
