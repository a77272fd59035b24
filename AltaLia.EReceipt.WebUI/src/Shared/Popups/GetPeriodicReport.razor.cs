/*
 * Lets the user choose a user, a date range, a paper width and a txt or jpg format for a periodic
 * report, fetches that report from the report service and saves it in the browser through JS
 * interop. Every selection handler clears ReportFile and IsFileLoadEnable and re-renders. After
 * that render, OnAfterRenderAsync calls GetFile if a format is chosen and the range is valid.
 * GetFile reads the token from protected local storage, builds the request from
 * GetPeriodicReportModel and fills ReportFile. DownloadFileAsync saves the file and then clears
 * the format so nothing is fetched again until the user picks one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

public class GetPeriodicReportBase : ComponentBase
{
	[Parameter]
	public UserViewModel SelectedUser { get; set; } = new UserViewModel();
	[Parameter]
	public List<UserViewModel> Users { get; set; } = new List<UserViewModel>();
	[Parameter]
	public DateTime StartDate { get; set; } = DateTimeUtils.StartOfDay(DateTime.Today.AddMonths(-1));
	[Parameter]
	public DateTime EndDate { get; set; } = DateTimeUtils.EndOfDay(DateTime.Now);
	[Parameter]
	public EventCallback ClosePopup { get; set; }

	[Inject]
	protected IStringLocalizer<App> Localizer { get; set; } = null!;
	[Inject]
	protected IConfiguration Configuration { get; set; } = null!;
	[Inject]
	protected IJSRuntime IJSRuntime { get; set; } = null!;
	[Inject]
	protected Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage.ProtectedLocalStorage LocalStorageService { get; set; } = null!;
	[Inject]
	protected IReportService ReportService { get; set; } = null!;
	protected FileDownloadModel ReportFile { get; set; } = null!;
	protected GetPeriodicReportModel GetPeriodicReportModel { get; set; } = null!;
	protected List<string> FileFormatCollection { get; set; } = null!;
	protected PaperWidth PaperWidth { get; set; } = PaperWidth.Width53;
	protected string SelectedFileFormat { get; set; } = string.Empty;
	/// <summary>
	/// True once ReportFile holds a fetched report that can be saved; the handlers set it back to
	/// false to force a new fetch.
	/// </summary>
	protected bool IsFileLoadEnable { get; set; }
	protected bool IsFileLoading { get; set; }
	protected string ErrorMessage { get; set; } = string.Empty;



	protected override async Task OnInitializedAsync()
	{
		// If the section is missing, the list is empty rather than null, so the format selector
		// simply has no options.
		List<string>? fileFormatCollection = Configuration.GetSection("ReceiptsFileFormats").Get<string[]>()?.ToList();
		FileFormatCollection = fileFormatCollection ?? new List<string>();
		// The parameters are copied only once here; after this, the handlers update this model and
		// not the parameters.
		GetPeriodicReportModel = new GetPeriodicReportModel()
		{
			StartDate = StartDate,
			EndDate = EndDate,
			UserId = SelectedUser.Id
		};
		await base.OnInitializedAsync();
	}
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// The fetch is lazy. It needs a chosen format, no load in progress, no loaded file, and
		// StartDate strictly before EndDate. Since each handler clears the file and calls
		// StateHasChanged, changing the width, user or dates leads to a new fetch on the next
		// render.
		if (!string.IsNullOrEmpty(SelectedFileFormat) && !IsFileLoading && !IsFileLoadEnable && (ReportFile?.FileName == null || ReportFile.File == null) && !(GetPeriodicReportModel.StartDate >= GetPeriodicReportModel.EndDate))
			await GetFile(SelectedFileFormat);
	}

	protected void OnPaperWidthChange(ChangeEventArgs e)
	{
		// The value's text must name a PaperWidth member or hold its number, or Enum.Parse throws.
		PaperWidth width = Enum.Parse<PaperWidth>(e.Value.ToString()!);
		// Choosing the same width again keeps the loaded file and causes no new fetch.
		if (PaperWidth == width) return;
		ReportFile = new FileDownloadModel();
		IsFileLoadEnable = false;
		PaperWidth = width;
		StateHasChanged();
	}
	protected void SelectUser(ChangeEventArgs e)
	{
		Guid userId = Guid.TryParse(e.Value!.ToString(), out Guid id) ? id : Guid.Empty;
		SelectedUser = Users.FirstOrDefault(u => u.Id == userId)!;
		GetPeriodicReportModel.UserId = SelectedUser.Id;
		ReportFile = new FileDownloadModel();
		IsFileLoadEnable = false;
		StateHasChanged();
	}
	protected void OnFileFormatChange(ChangeEventArgs e)
	{
		if (SelectedFileFormat.Equals(e.Value!.ToString())) return;
		ReportFile = new FileDownloadModel();
		IsFileLoadEnable = false;
		SelectedFileFormat = e.Value!.ToString();
		// Only a format that contains "txt" or "jpg", in any case, stays selected; for example
		// "PDF" becomes empty, so OnAfterRenderAsync starts no fetch.
		if (!SelectedFileFormat.Contains("txt", StringComparison.OrdinalIgnoreCase) && !SelectedFileFormat.Contains("jpg", StringComparison.OrdinalIgnoreCase))
			SelectedFileFormat = string.Empty;
		StateHasChanged();
	}
	protected void OnDateChanged()
	{
		// Equal start and end dates also count as invalid; ErrorMessage holds a key for the error
		// text, not the text itself.
		if (GetPeriodicReportModel.StartDate >= GetPeriodicReportModel.EndDate)
			ErrorMessage = "date_range_error";
		else ErrorMessage = string.Empty;
		ReportFile = new FileDownloadModel();
		IsFileLoadEnable = false;
		StateHasChanged();
	}


	private async Task GetFile(string selectedFileFormat)
	{
		if (IsFileLoadEnable || (ReportFile?.FileName != null && ReportFile.File != null)) return;
		// This is set and rendered before the awaits, so renders during the request see a load in
		// progress and do not start a second fetch.
		IsFileLoading = true;
		StateHasChanged();
		var tokenResult = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
		var token = tokenResult.Value;
		// Without a stored token, no request is sent.
		if (token is null) return;
		if (selectedFileFormat.Contains("txt", StringComparison.OrdinalIgnoreCase))
		{
			// The request takes its dates from GetPeriodicReportModel, which the date inputs edit.
			var getPeriodicReportModel = new GetFormattedPeriodicReportModel()
			{
				PaperWidth = PaperWidth,
				StartDate = GetPeriodicReportModel.StartDate,
				EndDate = GetPeriodicReportModel.EndDate,
				UserId = GetPeriodicReportModel.UserId
			};
			string? report = await ReportService.GetTxtPeriodicReport(getPeriodicReportModel, token);
			// A null report closes the popup through the parent instead of storing an empty file.
			if (report is null)
			{
				Close();
				return;
			}
			ReportFile = new FileDownloadModel()
			{
				FileName = $"{getPeriodicReportModel.UserId}-{StartDate.ToShortDateString()}-{EndDate.ToShortDateString()}.txt",
				FileContent = report,
				File = System.Text.Encoding.UTF8.GetBytes(report!)
			};
			IsFileLoadEnable = true;
		}
		else if (selectedFileFormat.Contains("jpg", StringComparison.OrdinalIgnoreCase))
		{
			var getPeriodicReportModel = new GetFormattedPeriodicReportModel()
			{
				PaperWidth = PaperWidth,
				StartDate = GetPeriodicReportModel.StartDate,
				EndDate = GetPeriodicReportModel.EndDate,
				UserId = GetPeriodicReportModel.UserId
			};
			byte[]? file = await ReportService.GetJpgPeriodicReport(getPeriodicReportModel, token);
			if (file is null) Close();
			ReportFile = new FileDownloadModel()
			{
				FileName = $"{getPeriodicReportModel.UserId}-{StartDate.ToShortDateString()}-{EndDate.ToShortDateString()}.jpg",
				File = file!
			};
			IsFileLoadEnable = true;
		}
		IsFileLoading = false;
		StateHasChanged();
	}

	protected async Task DownloadFileAsync()
	{
		// There is nothing to save until GetFile has set IsFileLoadEnable.
		if (!IsFileLoadEnable) return;
		await FileUtil.SaveAs(IJSRuntime, ReportFile.FileName!, ReportFile.File!);
		ReportFile = new FileDownloadModel();
		// Clearing the format as well as the file stops OnAfterRenderAsync from fetching the
		// report again right after the save.
		SelectedFileFormat = string.Empty;
		IsFileLoadEnable = false;
	}
	protected void Close()
	{
		// The parent's handler is started but not awaited.
		ClosePopup.InvokeAsync();
	}
}
