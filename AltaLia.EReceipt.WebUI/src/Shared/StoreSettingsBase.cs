/*
 * Runs a store-settings panel. It toggles the panel's visibility locally, asks the parent to enter
 * edit mode through EditSettings, and tracks the selected paper width parsed from a change event.
 * The StoreSettings model comes from the parent, and these methods change only local display
 * state, not the model.
 */
namespace AltaLia.EReceipt.WebUI.Shared
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;

    using AltaLia.EReceipt.SharedModels.Enums;
    using AltaLia.EReceipt.SharedModels.StoreSettings;

    public class StoreSettingsBase : ComponentBase
    {
        /// <summary>Получить/установить нужно ли редактировать настройки.</summary>
        [Parameter]
        public bool IsNeedToEditSettings { get; set; }

        /// <summary>Получить/установить нужно ли открывать настройки магазина.</summary>
        [Parameter]
        public bool IsNeedToOpenStoreSettings { get; set; }

        /// <summary>Получить/установить модель StoreSettings.</summary>
        [Parameter]
        public StoreSettingsModel? StoreSettings { get; set; } = new StoreSettingsModel();

        /// <summary>Получить/установить обратный вызов редактирования настроек.</summary>
        [Parameter]
        public EventCallback<bool> EditSettings { get; set; }

        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        /// <summary>Получить/установить PaperWidth.</summary>
        protected PaperWidth PaperWidth { get; set; } = PaperWidth.Width80;

        /// <summary>Получить/установить TooltipHoverClass.</summary>
        protected string? TooltipHoverClass { get; set; } = string.Empty;

        /// <summary>Процедура записи магазина настроек.</summary>
        protected void ShowStoreSettings()
        {
            // This flips a parameter locally. If the parent re-renders and supplies this
            // parameter, the parent's value replaces it.
            IsNeedToOpenStoreSettings = !IsNeedToOpenStoreSettings;
            StateHasChanged();
        }

        /// <summary>Редактировать настройки магазина.</summary>
        protected void EditStoreSettings()
        {
            // The callback always receives true. It is not awaited, so the re-render is requested
            // right after the callback starts.
            _ = EditSettings.InvokeAsync(true);
            StateHasChanged();
        }

        protected async Task OnPaperWidthChange(ChangeEventArgs e)
        {
            // Enum.Parse accepts a member name or its numeric text and throws on any other value.
            var width = Enum.Parse<PaperWidth>(e.Value.ToString());

            // Selecting the width already in use skips the re-render.
            if (PaperWidth == width)
            {
                return;
            }

            PaperWidth = width;

            await InvokeAsync(StateHasChanged);
        }
    }
}
