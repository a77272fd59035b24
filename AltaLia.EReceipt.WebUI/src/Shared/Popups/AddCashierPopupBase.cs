/*
 * Backs a popup that gathers a new cashier into a CashierModel and hands it to the parent through
 * the AddCashier callback. Closing, by button or the Escape key, is also left to the parent
 * through ClosePopup, and the component saves nothing itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using AltaLia.Prro.Documents.Models.XmlForms;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class AddCashierPopupBase : ComponentBase
    {
        [Parameter] public EventCallback ClosePopup { get; set; }
        [Parameter] public EventCallback<CashierModel> AddCashier { get; set; }
        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorageService { get; set; }
        [Inject] private ILogger<AddCashierPopupBase> Logger { get; set; }
        protected string ErrorMessage { get; set; }
        /// <summary>
        /// Created once per component instance, so each confirm passes this same object to the
        /// parent.
        /// </summary>
        protected CashierModel Cashier { get; set; } = new CashierModel();

        protected void KeyboardEventHandler(KeyboardEventArgs args)
        {
            // Only the Escape key closes the popup; every other key is ignored.
            if (args.Key == "Escape")
                Close();
        }

        protected void Close()
        {
            ClosePopup.InvokeAsync();
        }

        protected async Task ConfirmAddCashier()
        {
            await AddCashier.InvokeAsync(Cashier);
        }
    }
}
