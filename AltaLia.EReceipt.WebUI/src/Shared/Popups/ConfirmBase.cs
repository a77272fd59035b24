/*
 * Carries the parameters of a generic confirm dialog: the UserRequest and ClosePopup callbacks,
 * title, question, answer labels and style classes, plus the localizer. It has no logic of its
 * own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class ConfirmBase : ComponentBase
    {
        [Parameter] public EventCallback<bool> UserRequest { get; set; }
        [Parameter] public EventCallback ClosePopup { get; set; }
        [Parameter] public string Title { get; set; } = "need_to_confirm";
        [Parameter] public string CustomPopupStyleClass { get; set; } = "";
        /// <summary>
        /// Question and both style classes default to an empty string rather than null.
        /// </summary>
        [Parameter] public string Question { get; set; } = string.Empty;
        [Parameter] public string CancelationAnswer { get; set; } = "cancel";
        [Parameter] public string ConfirmationAnswer { get; set; } = "confirm";
        [Parameter] public string CancelationStyleClass { get; set; } = string.Empty;
        [Parameter] public string ConfirmationStyleClass { get; set; } = string.Empty;

        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
    }
}
