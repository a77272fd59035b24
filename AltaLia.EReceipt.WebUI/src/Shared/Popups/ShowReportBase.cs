/*
 * Popup base that fetches a rendered report image and shows it inline. On initialization it reads
 * the stored token and builds a request model matching ReportType. A Z report is requested by the
 * entry's fiscal number, an X report by user, and a periodic report by date range and registrar
 * fiscal number. The matching IReportService method is called and the returned bytes become a data
 * URI in ImageSRC. A missing token, a missing Report for any type other than PeriodicReport, or a
 * null result closes the popup instead of showing anything.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Documents.Interfaces;
using Timer = System.Timers.Timer;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

public class ShowReportBase : ComponentBase
{
    [Parameter]
    public IRegistrarEntry Report { get; set; }

    [Parameter]
    public ReportType ReportType { get; set; }

    [Parameter]
    public Guid? UserId { get; set; }

    [Parameter]
    public EventCallback ClosePopup { get; set; }

    [Inject]
    protected IStringLocalizer<App> Localizer { get; set; }

    [Parameter]
    public DateTime? StartDate { get; set; }

    [Parameter]
    public DateTime? EndDate { get; set; }

    private long? _registrarFiscalNumber = null; 
    [Parameter]
    public long? RegistrarFiscalNumber { get => _registrarFiscalNumber; set => _registrarFiscalNumber = value; }

    /// <summary>
    /// Not a parameter, so every request made by this popup uses the narrow width; it goes into
    /// each of the three request models.
    /// </summary>
    protected PaperWidth PaperWidth { get; set; } = PaperWidth.Width53;
    protected string ImageSRC { get; set; } = string.Empty;
    protected byte[] ReportFile { get; set; } = default;

    [Inject]
    ILogger<LoadFileBase> Logger { get; set; }

    [Inject]
    protected ProtectedLocalStorage LocalStorageService { get; set; }

    [Inject]
    protected IReportService ReportService { get; set; }

    [Inject]
    protected CompaniesService CompaniesService { get; set; }

    protected override async Task OnInitializedAsync()
    {
        var data = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
        var token = data.Value;


        // A Report entry is required for every type except PeriodicReport. With a null token or a
        // missing entry, the popup closes without calling the report service.
        if (token is null || (Report is null && ReportType != ReportType.PeriodicReport))
        {
            Close();
            return;
        }

        switch (ReportType)
        {
            case ReportType.ZReport:
                var getJpgZReportModel = new GetReceiptVisualizationModel()
                {
                    FiscalNumber = Report.Head.FiscalNumber,
                    PaperWidth = PaperWidth,
                    CompanyId = AppState.SelectedCompany.Id
                };

                ReportFile = await ReportService.GetJpgZReport(getJpgZReportModel, token);
                break;

            case ReportType.XReport:
                var getJpgXReportModel = new GetJpgXReportModel()
                {
                    PaperWidth = this.PaperWidth,
                    UserId = this.UserId,
                    CompanyId = AppState.SelectedCompany.Id
                };

                ReportFile = await ReportService.GetJpgXReport(getJpgXReportModel, token);
                break;
            case ReportType.PeriodicReport:

                // Missing dates fall back to the current time, so with neither date set both
                // StartDate and EndDate are the moment of this call. Unlike the Z and X requests,
                // no CompanyId is set on this model.
                var getJpgPeriodicReportModel = new GetFormattedPeriodicReportModel
                {
                    UserId = UserId,
                    StartDate = this.StartDate ?? DateTime.Now,
                    EndDate = this.EndDate ?? DateTime.Now,
                    PaperWidth = PaperWidth,
                    RegistrarFiscalNumber = RegistrarFiscalNumber
                };

                ReportFile = await ReportService.GetJpgPeriodicReport(getJpgPeriodicReportModel, token);
                break;
        }

        // Also reached when ReportType matches no case, because ReportFile then keeps its default
        // null.
        if (ReportFile is null)
        {
            Close();
            return;
        }

        // The bytes are embedded as a base64 data URI so the markup can show them without a
        // separate request. For example, the bytes 0x01 0x02 encode to AQI=.
        ImageSRC = "data:image/png;base64," + Convert.ToBase64String(ReportFile);

        await base.OnInitializedAsync();
    }

    protected void Close()
    {
        ClosePopup.InvokeAsync();
    }
}
