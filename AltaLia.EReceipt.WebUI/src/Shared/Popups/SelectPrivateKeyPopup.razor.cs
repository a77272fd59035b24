/*
 * Lists the certificates from the certificate service so the user can pick one by serial number
 * and hand it to the parent's GetTickets callback. The list loads once after the first render, and
 * if there is exactly one certificate it is preselected. Pressing Escape or calling Close tells
 * the parent through ClosePopup. A change event stores the chosen serial, and confirming sends it
 * on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

public class SelectPrivateKeyPopupBase : ComponentBase
{
	[Parameter]
	public EventCallback ClosePopup { get; set; }
	[Parameter]
	public EventCallback<string> GetTickets { get; set; }

	[Inject]
	protected IStringLocalizer<App> Localizer { get; set; } = null!;
	[Inject]
	protected ProtectedLocalStorage LocalStorageService { get; set; } = null!;
	[Inject]
	private ILogger<SelectPrivateKeyPopupBase> Logger { get; set; } = null!;
	[Inject]
	ICertificateService CertificateService { get; set; } = null!;
	[Inject]
	private DocumentsHttpService DocumentsHttpService { get; set; } = null!;



	protected List<CertificateViewModel> Certificates { get; set; } = new List<CertificateViewModel>();
	protected string ErrorMessage { get; set; } = null!;
	protected string SelectedSerialNumber { get; set; } = null!;


	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// Loading happens after the first render, so StateHasChanged is needed to show the list
		// once it arrives.
		if (firstRender)
		{
			Certificates = await CertificateService.GetAllCertificates() ;
			// With a single certificate the user can confirm at once without choosing.
			if (Certificates.Count == 1)
				SelectedSerialNumber = Certificates.First().SerialNumber;
			StateHasChanged();
		}
		await base.OnAfterRenderAsync(firstRender);
	}

	protected void KeyboardEventHandler(KeyboardEventArgs args)
	{
		if (args.Key == "Escape")
			Close();
	}

	protected void Close()
	{
		ClosePopup.InvokeAsync();
	}
	protected void OnCertificateSelectedChange(ChangeEventArgs eventArgs)
	{
		SelectedSerialNumber = eventArgs.Value!.ToString()!;
	}
	protected async Task OnCertificateSelected()
	{
		// The serial number is passed to the parent, and nothing more is done with it here.
		await GetTickets.InvokeAsync(SelectedSerialNumber);
	}
}
