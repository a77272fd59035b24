/*
 * Backs a dialog that edits a StoreSettingsModel supplied by the parent and saves it through
 * IStoreSettingsService.CreateOrUpdate. The dialog covers header and footer alignment, paper width
 * and tax-group selection state. The alignment choices write straight into the parent's model, so
 * the parent sees those edits before saving. A save reports success with UserRequest(true). A
 * validation failure, a null result or an exception instead sets ErrorMessage, which a later
 * render clears after a delay.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class EditStoreSettingsBase : ComponentBase
    {
        [Parameter] public StoreSettingsModel StoreSettings { get; set; }
        [Parameter] public EventCallback<bool> UserRequest { get; set; }
        [Parameter] public EventCallback ClosePopup { get; set; }
        [Parameter] public string CancelationAnswer { get; set; } = "cancel";
        [Parameter] public string ConfirmationAnswer { get; set; } = "confirm";
        [Parameter] public string CancelationStyleClass { get; set; } = string.Empty;
        [Parameter] public string ConfirmationStyleClass { get; set; } = string.Empty;
        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected IStoreSettingsService StoreSettingsService { get; set; }
        [Inject] private ILogger<EditStoreSettingsBase> Logger { get; set; }
        protected bool IsNeedToChangeTaxGroups { get; set; } = false;
        protected bool IsComposedGroup { get; set; } = false;
        protected string ErrorMessage { get; set; }
        protected char SelectedChar { get; set; } = '\0';
        protected char SelectedMixedFirstChar { get; set; } = '\0';
        protected char SelectedMixedSecondChar { get; set; } = '\0';
        protected TaxDefinition SelectedTaxes { get; set; } = new();
        /// <summary>
        /// Holds the 33 Ukrainian capital letters in alphabet order.
        /// </summary>
        protected List<char> CharCollection { get; set; } = new List<char>
        {
            'А', 'Б', 'В', 'Г', 'Ґ', 'Д', 'Е', 'Є', 'Ж', 'З', 'И', 'І', 'Ї', 'Й', 'К', 'Л', 'М', 'Н', 'О', 'П', 'Р', 'С', 'Т', 'У', 'Ф', 'Х', 'Ц',
            'Ч', 'Ш', 'Щ', 'Ь', 'Ю', 'Я'
        };
        /// <summary>
        /// Kept only in this component; OnPaperWidthChange changes it, but nothing here writes it
        /// to StoreSettings.
        /// </summary>
        protected PaperWidth PaperWidth { get; set; } = PaperWidth.Width80;
        protected List<Align> AlignValues { get; set; } = new List<Align>();
        protected Align HeaderAlign { get; set; }
        protected Align FooterAlign { get; set; }
        protected bool IsLoading { get; set; }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Alignments are copied from the parameter only on first render, so a StoreSettings
            // passed later does not reset them. AlignValues lists every Align member in value
            // order.
            if (firstRender)
            {
                HeaderAlign = StoreSettings.HeaderAlign;
                FooterAlign = StoreSettings.FooterAlign;
                AlignValues = Enum.GetValues(typeof(Align)).OfType<Align>().ToList();
                StateHasChanged();
            }

            // Any render with a message pending starts the timed clear.
            if (!string.IsNullOrEmpty(ErrorMessage)) ErrorMessageTimeout();

            await base.OnAfterRenderAsync(firstRender);
        }

        protected async void ErrorMessageTimeout()
        {
            if (string.IsNullOrEmpty(ErrorMessage)) return;

            // Waits 5 seconds, longer than the e-mail dialog's 2.
            await Task.Delay(5000);
            ErrorMessage = string.Empty;
            await InvokeAsync(StateHasChanged);
        }

        protected async Task OnPaperWidthChange(ChangeEventArgs e)
        {
            // Enum.Parse accepts either the member name or its number as text. If the parsed width
            // equals the current one, no re-render is triggered.
            var width = Enum.Parse<PaperWidth>(e.Value.ToString());
            if (PaperWidth == width) return;
            PaperWidth = width;
            await InvokeAsync(StateHasChanged);
        }

        protected void ApplyHeaderAlign(Align align)
        {
            // Writes the choice to both the displayed field and the parent's model, so it is saved
            // with the next CreateOrUpdate.
            HeaderAlign = StoreSettings.HeaderAlign = align;
            InvokeAsync(StateHasChanged);
        }

        protected void ApplyFooterAlign(Align align)
        {
            FooterAlign = StoreSettings.FooterAlign = align;
            InvokeAsync(StateHasChanged);
        }

        protected async void HandleUpdateStoreSettings()
        {
            // A null or empty DefaultTaxSymbols list blocks saving before any service call or
            // loading state.
            if ((StoreSettings.DefaultTaxSymbols?.Count ?? 0) == 0)
            {
                ErrorMessage = Localizer["taxsybols_required"].Value;
                await InvokeAsync(StateHasChanged);
                return;
            }

            IsLoading = true;
            try
            {
                var storeSettings = await StoreSettingsService.CreateOrUpdate(StoreSettings);

                // A null result from the service counts as a failed save and leaves the dialog
                // open with an error.
                if (storeSettings is null)
                {
                    IsLoading = false;
                    ErrorMessage = Localizer["update_error"].Value;
                    await InvokeAsync(StateHasChanged);
                    return;
                }
            }
            catch (Exception exc)
            {
                Logger.LogDebug("[AppState Exception - " + exc.Source.ToUpper() + "] " + (exc.TargetSite?.ToString() ?? " ") +
                    "  " + Newtonsoft.Json.JsonConvert.SerializeObject(exc, Newtonsoft.Json.Formatting.Indented));

                ErrorMessage = Localizer[exc.Message].Value;
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
                return;
            }
            // Reached only after a non-null result. The parent learns of success through
            // UserRequest(true), and this method never sends false.
            IsLoading = false;
            await UserRequest.InvokeAsync(true);
        }

        /// <summary>
        /// Public, unlike the other handlers. It only sets the message, which a later render clears
        /// after the delay.
        /// </summary>
        public async void IncorrectTaxGroupError()
        {
            ErrorMessage = Localizer["input_valid_tax_group"].Value;
            await InvokeAsync(StateHasChanged);
        }

        protected void Close() { ClosePopup.InvokeAsync(); }
    }
}
