/*
 * Shows the selected company's reports a page at a time and lets the user download a PDF of any
 * report. The page size comes from the "ReceiptsCount" setting, with 10 used when that is missing
 * or not positive. OnInitializedAsync builds the filter and loads the first page. ChangePage
 * reuses the same filter with a new Skip. A non-empty ErrorMessage is cleared five seconds after a
 * render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using AltaLia.Prro.Dto.Report;
using AltaLia.EReceipt.SharedModels.Documents;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Pages
{
    public class DocumentsBase : ComponentBase
    {
        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected IConfiguration Configuration { get; set; }
        [Inject] protected DocumentsHttpService DocumentsHttpService { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorage { get; set; }
        [Inject] protected IJSRuntime IJSRuntime { get; set; }

        protected int PagesCount { get;  private set; }

        protected List<Report> Documents { get; set; }
        protected Report SelectedDocument { get; set; }
        int DocumentsCount { get; set; }

        protected string ErrorMessage { get; set; } = string.Empty;
        protected DocumentsFilterModel DocumentsFilterModel { get; set; }

        protected bool IsLoading { get; set; }

        protected override async Task OnInitializedAsync()
        {
            IsLoading = true;
            StateHasChanged();

            // GetValue<int> gives 0 when the key is absent, which the next line replaces with 10.
            DocumentsCount = Configuration.GetValue<int>("ReceiptsCount");
            DocumentsCount = DocumentsCount > 0 ? DocumentsCount : 10;
            DocumentsFilterModel = new DocumentsFilterModel { Take = DocumentsCount, CompanyId = AppState.SelectedCompany.Id };

            var documents = await DocumentsHttpService.GetDocumentsByFilter(DocumentsFilterModel);
            // A null response becomes an empty list so the view can still iterate it.
            Documents = documents ?? new List<Report>();
            PagesCount = (int)Math.Ceiling(1d / DocumentsCount);

            IsLoading = false;
            StateHasChanged();

            await base.OnInitializedAsync();
        }

        protected async Task DownloadReport(Report report)
        {
            var pdf = await DocumentsHttpService.GetPdfReportById(report.Id, AppState.SelectedCompany.Id);
            if (pdf is null) return;
            // The download name swaps ".XML" for ".PDF" case-sensitively, so "r1.XML" becomes
            // "r1.PDF" while "r1.xml" stays unchanged.
            await FileUtil.SaveAs(IJSRuntime, report.FileName.Replace(".XML", ".PDF"), pdf);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Started without awaiting, so rendering is not held up. Each render that sees a
            // message starts another timer.
            if (!string.IsNullOrEmpty(ErrorMessage)) ErrorMessageTimeout();
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Runs on every render while a message is set. Waits five seconds without blocking the
        /// calling thread before the message is cleared.
        /// </summary>
        protected async void ErrorMessageTimeout()
        {
            if (string.IsNullOrEmpty(ErrorMessage)) return;
            await Task.Delay(5000);
            ErrorMessage = string.Empty;
            // InvokeAsync is used because the code after Task.Delay is not guaranteed to run on
            // the renderer's context.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// async void means the caller cannot await this, and exceptions are not returned to it.
        /// </summary>
        protected async void ChangePage(int page)
        {
            IsLoading = true;
            await InvokeAsync(StateHasChanged);

            DocumentsFilterModel.CompanyId = AppState.SelectedCompany.Id;
            // Pages are counted from 1: with 10 per page, page 3 gives Skip = (3 - 1) * 10 = 20.
            DocumentsFilterModel.Skip = (page - 1) * DocumentsCount;
            Documents = await DocumentsHttpService.GetDocumentsByFilter(DocumentsFilterModel);
            PagesCount = (int)Math.Ceiling(1d / DocumentsCount);

            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
