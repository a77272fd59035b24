/*
 * Holds the inputs of an info popup: a title defaulting to "need_to_confirm", its message, a style
 * class, and a callback the parent runs on close.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
	public class InfoBase : ComponentBase
	{
		[Parameter]
		public string Title { get; set; } = "need_to_confirm";
		[Parameter]
		public string Info { get; set; } = string.Empty;
		[Parameter]
		public string ConfirmationStyleClass { get; set; } = string.Empty;
		[Parameter]
		public EventCallback ClosePopup { get; set; }
		[Inject]
		protected IStringLocalizer<App> Localizer { get; set; } = null!;
	}
}
