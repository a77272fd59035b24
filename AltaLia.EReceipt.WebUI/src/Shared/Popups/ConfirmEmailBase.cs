/*
 * Backs a popup that shows the admin e-mail address and lets the user ask the parent, through
 * ResendConfirmationEmail, to resend the confirmation e-mail there. On first render it subscribes
 * to IErrorMessageHandlingService.SendError and shows each non-empty message in ErrorMessage. On
 * any later render with a message pending, it starts a timer that clears the message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class ConfirmEmailBase : ComponentBase
    {
        [Parameter] public EventCallback ClosePopup { get; set; }
        [Parameter] public EventCallback<RecipientAddress> ResendConfirmationEmail { get; set; }
        [Inject] protected IStringLocalizer<App> Localizer { get; set; }

        [Inject] protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }
        [Inject] protected IUserService UserService { get; set; }
        protected string ErrorMessage { get; set; } = string.Empty;
        protected bool ShowChangeEmail { get; set; }
        protected RecipientAddress RecipientAddress { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var recipientAddress = await UserService.GetAdminEmail();
            // Falls back to an empty RecipientAddress, so a missing address from the service does
            // not leave the property null once initialization finishes.
            RecipientAddress = recipientAddress != null ? recipientAddress : new RecipientAddress();
            StateHasChanged();
            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Subscribes only on the first render, so the handler is added once per component
                // instance.
                ErrorMessageHandlingService.SendError += ErrorMessageHandling;
            }
            else if (!string.IsNullOrEmpty(ErrorMessage))
            {
                // Runs on any later render while a message is set, which starts the timed clear.
                ErrorMessageTimeout();
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        protected void KeyboardEventHandler(KeyboardEventArgs args)
        {
            if (args.Key == "Escape")
                Close();
        }

        protected void Close() => ClosePopup.InvokeAsync();

        protected void ResendEmail()
        {
            ResendConfirmationEmail.InvokeAsync(RecipientAddress);
        }

        private void ErrorMessageHandling(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;
            ErrorMessage = message;
            // Re-renders through InvokeAsync because SendError can be raised outside the
            // component's render context.
            InvokeAsync(StateHasChanged);
        }

        protected async void ErrorMessageTimeout()
        {
            if (string.IsNullOrEmpty(ErrorMessage))
                return;
            // Waits 2 seconds asynchronously before the message is cleared.
            await Task.Delay(2000);
            ErrorMessage = string.Empty;
            await InvokeAsync(StateHasChanged);
        }

    }
}
