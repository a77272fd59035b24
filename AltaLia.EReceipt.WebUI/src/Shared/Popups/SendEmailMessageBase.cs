/*
 * Popup base that emails a receipt. SendEmailMessageBase lets the user enter an address;
 * SendReceiptByEmailAsync then reads the stored token, sends the receipt together with the company
 * currently selected in AppState, and closes the popup on success. Error messages arrive through
 * an event on the error-handling service. The component subscribes to that event after its first
 * render and unsubscribes in Dispose. Each later render that finds a message starts a two-second
 * timer that clears it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

public class SendEmailMessageBase : ComponentBase, IDisposable
{
    [Parameter]
    public EventCallback ClosePopup { get; set; }

    [Parameter]
    public ReceiptExtended Receipt { get; set; } = new ReceiptExtended();

    [Parameter]
    public PaperWidth PaperWidth { get; set; } = PaperWidth.Width53;

    [Inject]
    protected IStringLocalizer<App> Localizer { get; set; }

    [Inject]
    protected ProtectedLocalStorage LocalStorageService { get; set; }

    [Inject]
    protected IMessageSenderService MessageSenderService { get; set; }

    [Inject]
    protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }

    [Inject]
    protected CompaniesService Service { get; set; }

    protected RecipientAddress RecipientAddress { get; set; } = new RecipientAddress();
    protected string ErrorMessage { get; set; } = string.Empty;
    protected bool IsReceiptSending { get; set; }

    /// <summary>
    /// The first render only subscribes. Later renders, including the one that ErrorMessageHandling
    /// triggers, see a non-empty ErrorMessage and schedule its clearing. Each such render starts
    /// another timer while the message is still set.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            ErrorMessageHandlingService.SendError += ErrorMessageHandling;
        }
        else if (!string.IsNullOrEmpty(ErrorMessage))
        {
            ErrorMessageTimeout();
        }
        return base.OnAfterRenderAsync(firstRender);
    }

    protected async Task SendReceiptByEmailAsync()
    {
        // The flag is set and the UI re-rendered before any await, so the sending state is visible
        // while the token read and the send are in progress.
        IsReceiptSending = true;
        StateHasChanged();

        var data = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
        var token = data.Value;

        // The typed address is written into the Receipt parameter object itself, so the receipt
        // keeps the new address whatever the send returns.
        Receipt.RecipientEmailAddress = RecipientAddress.Email;


        var sendReceipt = new ReceiptSendModel
        {
            Receipt = this.Receipt,
            CompanyId = AppState.SelectedCompany.Id
        };

        var emailResult = await MessageSenderService.SendReceiptByEmail(sendReceipt, token);

        // On failure the popup stays open and only the sending flag is cleared. On success the
        // popup closes and the flag is left set.
        if (!emailResult)
        {
            IsReceiptSending = false;
            StateHasChanged();
            return;
        }

        Close();
    }

    protected void KeyboardEventHandler(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
        {
            Close();
        }
    }

    protected void Close()
    {
        ClosePopup.InvokeAsync();
    }

    public void Dispose()
    {
        ErrorMessageHandlingService.SendError -= ErrorMessageHandling;
    }

    /// <summary>
    /// Null or empty messages are ignored, so they cannot blank a message already on screen.
    /// InvokeAsync queues the re-render on the component's dispatcher, because the event may be
    /// raised from outside it.
    /// </summary>
    private void ErrorMessageHandling(string? message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        ErrorMessage = message;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Returns at once if there is nothing to clear. Otherwise it waits 2000 ms, empties the
    /// message and re-renders, so a message stays visible for about two seconds after the render
    /// that started the timer.
    /// </summary>
    protected async void ErrorMessageTimeout()
    {
        if (string.IsNullOrEmpty(ErrorMessage))
        {
            return;
        }

        await Task.Delay(2000);
        ErrorMessage = string.Empty;

        await InvokeAsync(StateHasChanged);
    }
}
