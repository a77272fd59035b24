/*
 * Code-behind for an invalid-license popup with a settable title and a localizer; ClosePopup only
 * asks the component to re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class InvalidLicenseBase : ComponentBase
    {
		[Inject]
		protected IStringLocalizer<App> Localizer { get; set; } = null!;
		[Parameter]
		public string Title { get; set; } = "invalid_license";
		public void ClosePopup()
        {
			StateHasChanged();
        }
    }
}
