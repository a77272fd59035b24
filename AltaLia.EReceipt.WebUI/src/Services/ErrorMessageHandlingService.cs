/*
 * Passes error text to whatever handler is assigned to SendError after cleaning it; a null or
 * empty message, or no assigned handler, makes a call do nothing.
 */
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Services
{
    public class ErrorMessageHandlingService:IErrorMessageHandlingService
    {
        public Action<string>? SendError { get; set; }
        
        private readonly IStringLocalizer<App> _localizer;
        public ErrorMessageHandlingService(IStringLocalizer<App> localizer)
        {
            _localizer = localizer;
        }
        
        public void Invoke(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;
            message = message.Replace("\"", "");
            SendError?.Invoke(message);
        }

        public void Invoke(string message, string[] keys)
        {
            if (string.IsNullOrEmpty(message))
                return;
            // Each key is replaced in turn by its localized value, so "cert_err failed" with keys
            // ["cert_err"] becomes the localized text plus " failed"; quotes are kept here.
            message = keys.Aggregate(message, (current, key) => current.Replace(key, _localizer[key].Value));
            SendError?.Invoke(message);
        }
    }
    
}
