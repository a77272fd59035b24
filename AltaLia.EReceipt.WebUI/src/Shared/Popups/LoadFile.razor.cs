/*
 * Code-behind for a popup that fetches a Z, X or periodic report as text or as an image and lets
 * the user save it. Changing the format or the paper width clears the held file. The next render
 * then has OnAfterRenderAsync start GetFile. GetFile reads the stored token and builds a request
 * model for the current ReportType. It calls IReportService, keeps the result in ReportFile and
 * sets IsFileLoadEnable. DownloadFileAsync saves that file and resets the state, so a new format
 * choice starts a new fetch.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Documents.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

/// <summary>
/// Report download popup for one Z or X report entry, or for a periodic range. The format and paper
/// width chosen trigger fetching after render.
/// </summary>
public class LoadFileBase : ComponentBase
{
	/// <summary>
	/// Entry for Z and X popups; its Head gives the fiscal number, date and time used in requests
	/// and file names.
	/// </summary>
	[Parameter]
	public IRegistrarEntry? Report { get; set; }
	[Parameter]
	public ReportType ReportType { get; set; }
	/// <summary>
	/// Sent in X and periodic requests.
	/// </summary>
	[Parameter]
	public Guid? UserId { get; set; }
	[Parameter]
	public EventCallback ClosePopup { get; set; }
	/// <summary>
	/// The periodic requests cast StartDate and EndDate to DateTime, so a null value throws
	/// InvalidOperationException there.
	/// </summary>
	[Parameter]
	public DateTime? StartDate { get; set; }
	[Parameter]
	public DateTime? EndDate { get; set; }
	/// <summary>
	/// Sent only with periodic requests.
	/// </summary>
	[Parameter]
	public long? RegistrarFiscalNumber { get; set; }

	[Inject]
	protected IStringLocalizer<App> Localizer { get; set; } = null!;
	[Inject]
	protected IConfiguration Configuration { get; set; } = null!;
	[Inject]
	private ILogger<LoadFileBase> Logger { get; set; } = null!;
	[Inject]
	protected IJSRuntime IJSRuntime { get; set; } = null!;
	[Inject]
	protected Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage.ProtectedLocalStorage LocalStorageService { get; set; } = null!;
	[Inject]
	protected IReportService ReportService { get; set; } = null!;
	/// <summary>
	/// Null until a change handler first assigns it; the null-conditional checks treat null as no
	/// file held.
	/// </summary>
	protected FileDownloadModel ReportFile { get; set; } = null!;
	protected List<string> FileFormatCollection { get; set; } = null!;
	/// <summary>
	/// Sent with every request, so each width yields its own rendering.
	/// </summary>
	protected PaperWidth PaperWidth { get; set; } = PaperWidth.Width53;
	protected string SelectedFileFormat { get; set; } = string.Empty;
	/// <summary>
	/// True once a fetch has stored a file; it enables DownloadFileAsync and stops further fetches
	/// until a change handler clears it.
	/// </summary>
	protected bool IsFileLoadEnable { get; set; }
	/// <summary>
	/// True while a fetch runs, so renders during the fetch don't start another one.
	/// </summary>
	protected bool IsFileLoading { get; set; }



	protected override async Task OnInitializedAsync()
	{
		// Z and X reports read Report.Head, so without an entry the popup closes. Period reports
		// need no entry. Execution still continues after Close.
		if (Report is null && ReportType != ReportType.PeriodicReport) Close();
		// Unlike the periodic popup, a missing "ReceiptsFileFormats" section throws here.
		List<string> fileFormatCollection = Configuration.GetSection("ReceiptsFileFormats").Get<string[]>().ToList();
		FileFormatCollection = fileFormatCollection;
		await base.OnInitializedAsync();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// Unlike the periodic popup, there is no date check here. For example, picking "txt"
		// fetches after the next render, and once IsFileLoadEnable is true, later renders skip the
		// fetch.
		if (!string.IsNullOrEmpty(SelectedFileFormat) && !IsFileLoading && !IsFileLoadEnable && (ReportFile?.FileName == null || ReportFile.File == null))
			GetFile(SelectedFileFormat);
		await base.OnAfterRenderAsync(firstRender);
	}

	protected async Task OnPaperWidthChange(ChangeEventArgs e)
	{
		PaperWidth width = Enum.Parse<PaperWidth>(e.Value.ToString()!);
		// Choosing the current width again keeps the held file and avoids a refetch.
		if (PaperWidth == width) return;
		ReportFile = new FileDownloadModel();
		IsFileLoadEnable = false;
		PaperWidth = width;
		// InvokeAsync marshals the re-render onto the renderer's synchronization context.
		await InvokeAsync(StateHasChanged);
	}
	protected async Task OnFileFormatChange(ChangeEventArgs e)
	{
		// Reselecting the same format keeps the held file.
		if (SelectedFileFormat.Equals(e.Value!.ToString())) return;
		ReportFile = new FileDownloadModel();
		IsFileLoadEnable = false;
		SelectedFileFormat = e.Value!.ToString();
		if (!SelectedFileFormat.Contains("txt", StringComparison.OrdinalIgnoreCase) && !SelectedFileFormat.Contains("jpg", StringComparison.OrdinalIgnoreCase))
			SelectedFileFormat = string.Empty;
		await InvokeAsync(StateHasChanged);
	}

	protected async void GetFile(string selectedFileFormat)
	{
		// Guards against a call made while a finished file is still held.
		if (IsFileLoadEnable || (ReportFile?.FileName != null && ReportFile.File != null)) return;
		IsFileLoading = true;
		await InvokeAsync(StateHasChanged);
		var tokenResult = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
		var token = tokenResult.Value;
		// Without a token, IsFileLoading stays true and blocks further fetches.
		if (token is null) return;
		if (selectedFileFormat.Contains("txt", StringComparison.OrdinalIgnoreCase))
		{
			switch (ReportType)
			{
				case ReportType.ZReport:
					// A Z report is identified by the entry's fiscal number and the selected
					// company's id.
					var getTxtZReportModel = new GetReceiptVisualizationModel()
					{
						PaperWidth = PaperWidth,
						FiscalNumber = Report!.Head.FiscalNumber,
						CompanyId=AppState.SelectedCompany.Id
					};
					string? zReport = await ReportService.GetTxtZReport(getTxtZReportModel, token);
					if (zReport is null) { Close(); return; }
					// The text is kept both as a string and as UTF-8 bytes; the bytes are what
					// DownloadFileAsync saves.
					ReportFile = new FileDownloadModel()
					{
						FileName = $"{Report!.Head.FiscalNumber}-{Report.Head.Date.ToShortDateString()}/{Report.Head.Time.ToShortTimeString()}.txt",
						FileContent = zReport!,
						File = System.Text.Encoding.UTF8.GetBytes(zReport!)
					};
					break;
				case ReportType.XReport:
					// X reports are requested by user and company. Report is still dereferenced
					// below for the file name, so an X popup needs an entry too.
					var getTxtXReportModel = new GetTxtXReportModel()
					{
						PaperWidth = PaperWidth,
						UserId = UserId,
						CompanyId=AppState.SelectedCompany.Id
					};
					string? xReport = await ReportService.GetTxtXReport(getTxtXReportModel, token);
					if (xReport is null) { Close(); return; }
					ReportFile = new FileDownloadModel()
					{
						FileName = $"{Report!.Head.FiscalNumber}-{Report.Head.Date.ToShortDateString()}/{Report.Head.Time.ToShortTimeString()}.txt",
						FileContent = xReport!,
						File = System.Text.Encoding.UTF8.GetBytes(xReport!)
					};
					break;
				case ReportType.PeriodicReport:
					var getPeriodicReportModel = new GetFormattedPeriodicReportModel()
					{
						UserId = UserId,
						PaperWidth = PaperWidth,
						StartDate = (DateTime)StartDate!,
						EndDate = (DateTime)EndDate!,
						RegistrarFiscalNumber = RegistrarFiscalNumber
					};
					string? report = await ReportService.GetTxtPeriodicReport(getPeriodicReportModel, token);
					if (report is null)
					{
						Close();
						return;
					}
					// The name is a new GUID, so every periodic fetch gets a different file name.
					ReportFile = new FileDownloadModel()
					{
						FileName = $"{Guid.NewGuid()}.txt",
						FileContent = report,
						File = System.Text.Encoding.UTF8.GetBytes(report!)
					};
					break;
			}
			IsFileLoadEnable = true;
		}
		else if (selectedFileFormat.Contains("jpg", StringComparison.OrdinalIgnoreCase))
		{
			switch (ReportType)
			{
				case ReportType.ZReport:
					// Same request shape as the text Z report, answered as image bytes.
					var getJpgZReportModel = new GetReceiptVisualizationModel()
					{
						FiscalNumber = Report!.Head.FiscalNumber,
						PaperWidth = PaperWidth,
						CompanyId=AppState.SelectedCompany.Id
					};
					byte[]? zReport = await ReportService.GetJpgZReport(getJpgZReportModel, token);
					ReportFile = new FileDownloadModel()
					{
						FileName = $"{Report!.Head.FiscalNumber}-{Report.Head.Date.ToShortDateString()}/{Report.Head.Time.ToShortTimeString()}.jpg",
						File = zReport!
					};
					break;
				case ReportType.XReport:
					var getJpgXReportModel = new GetJpgXReportModel()
					{
						PaperWidth = PaperWidth,
						UserId = UserId,
						CompanyId = AppState.SelectedCompany.Id
					};
					byte[]? xReport = await ReportService.GetJpgXReport(getJpgXReportModel, token);
					ReportFile = new FileDownloadModel()
					{
						FileName = $"{Report!.Head.FiscalNumber}-{Report.Head.Date.ToShortDateString()}/{Report.Head.Time.ToShortTimeString()}.jpg",
						File = xReport!
					};
					break;
				case ReportType.PeriodicReport:
					var getJpgPeriodicReportModel = new GetFormattedPeriodicReportModel()
					{
						UserId = UserId,
						PaperWidth = PaperWidth,
						StartDate = (DateTime)StartDate!,
						EndDate = (DateTime)EndDate!,
						RegistrarFiscalNumber = RegistrarFiscalNumber
					};
					byte[]? file = await ReportService.GetJpgPeriodicReport(getJpgPeriodicReportModel, token);
					// Close does not return, so a null image still produces a file entry marked
					// ready.
					if (file is null) Close();
					ReportFile = new FileDownloadModel()
					{
						FileName = $"{Guid.NewGuid()}.jpg",
						File = file!
					};
					break;
			}
			IsFileLoadEnable = true;
		}
		// This runs only on paths that reach the end. The early returns after Close leave
		// IsFileLoading true.
		IsFileLoading = false;
		StateHasChanged();
	}

	protected async Task DownloadFileAsync()
	{
		if (!IsFileLoadEnable) return;
		// Passes the name and the bytes held in ReportFile to the browser save helper.
		await FileUtil.SaveAs(IJSRuntime, ReportFile.FileName!, ReportFile.File!);
		// Clearing the file and the format means the next format choice starts a fresh fetch
		// instead of reusing this one.
		ReportFile = new FileDownloadModel();
		SelectedFileFormat = string.Empty;
		IsFileLoadEnable = false;
	}
	protected void Close()
	{
		// Fires the parent's callback without awaiting it, so this returns before the parent
		// handles the close.
		ClosePopup.InvokeAsync();
	}
}
