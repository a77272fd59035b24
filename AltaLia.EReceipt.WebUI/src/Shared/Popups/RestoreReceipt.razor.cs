/*
 * Shows restore progress from a ProgressStatusModel given by the parent, with an optional title;
 * closing is left to the parent through the ClosePopup callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

public class RestoreReceiptBase : ComponentBase
{
	[Parameter]
	public string? Title { get; set; }
	[Parameter]
	public EventCallback ClosePopup { get; set; }
	[Parameter]
	public ProgressStatusModel RestoreStatus { get; set; } = null!;

	[Inject]
	protected IStringLocalizer<App> Localizer { get; set; } = null!;


	protected void Close()
	{
		// The parent's handler is started without being awaited.
		ClosePopup.InvokeAsync();
	}
}
