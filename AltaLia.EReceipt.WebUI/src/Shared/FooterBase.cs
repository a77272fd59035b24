/*
 * Shows messages sent through the shared error service in the footer for two seconds. It
 * subscribes on the first render and unsubscribes on dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class FooterBase : ComponentBase, IDisposable
    {
        #region DI
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        [Inject]
        protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }
        #endregion

        #region Properties
        protected string ErrorMessage { get; set; } = string.Empty;
        #endregion

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Each later render that still has a message starts a timer that clears it.
                ErrorMessageHandlingService.SendError += ErrorMessageHandling;
            }
            else if (!string.IsNullOrEmpty(ErrorMessage))
            {
                // The timer's own re-render sees an empty message, so clearing does not start
                // another timer.
                ErrorMessageTimeout();
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Empty messages are ignored. InvokeAsync is used because SendError can be raised outside
        /// the renderer's context.
        /// </summary>
        private void ErrorMessageHandling(string message)
        {
            if (string.IsNullOrEmpty(message)) return;

            ErrorMessage = message;
            InvokeAsync(StateHasChanged);
        }

        protected async void ErrorMessageTimeout()
        {
            if (string.IsNullOrEmpty(ErrorMessage)) return;

            // Waits 2000 ms before clearing.
            await Task.Delay(2000);
            ErrorMessage = string.Empty;
            await InvokeAsync(StateHasChanged);
        }

        #region IDispose
        public void Dispose()
        {
            ErrorMessageHandlingService.SendError -= ErrorMessageHandling;
        }
        #endregion
    }
}
