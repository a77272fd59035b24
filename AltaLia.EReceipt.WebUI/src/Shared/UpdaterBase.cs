/*
 * Supplies only the injected localizer to the updater component and has no logic of its own.
 */
namespace AltaLia.EReceipt.WebUI.Shared
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;

    public class UpdaterBase : ComponentBase
    {
        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }
    }
}
