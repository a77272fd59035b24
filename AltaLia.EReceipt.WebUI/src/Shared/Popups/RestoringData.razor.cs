/*
 * Displays a data-restore state passed in as an ApiStateModel, with a localizer for its text, and
 * has no behavior of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class RestoringDataBase : ComponentBase
    {
		[Inject]
		protected IStringLocalizer<App> Localizer { get; set; } = null!;
		[Parameter]
		public ApiStateModel RestoreStatus { get; set; } = null!;
	}
}
