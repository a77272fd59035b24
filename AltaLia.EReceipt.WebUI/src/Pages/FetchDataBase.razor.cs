/*
 * Drives a Blazor page that lists fiscal receipts for the selected company, filtered by register
 * fiscal number, date range and document types, with paging. On first render it loads the active
 * registers, restores a saved filter from protected local storage if it still fits the company and
 * a known register, and then fetches receipts. Changes of register, dates, page or company rebuild
 * the filter through SetFilterData, which also saves it, and then reload through
 * LoadReceiptsByFilter. Flags such as IsLoading and IsNeedToShowReport tell the markup what to
 * show. The company-change subscription and the interceptor event set up at startup are removed
 * again in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Receipt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Pages
{
    public class FetchDataBase : ComponentBase, IDisposable
    {
        [Inject] protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }
        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected IConfiguration Configuration { get; set; }
        [Inject] protected IReceiptService ReceiptService { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] public InterceptorHttpService Interceptor { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorage { get; set; }
        [Inject] protected ICheckOutService CheckOutService { get; set; }
        [Inject] protected IJSRuntime IJSRuntime { get; set; }

        /// <summary>
        /// One-based page number; SetFilterData turns it into Skip = (Page - 1) * ReceiptsCount.
        /// </summary>
        protected int Page { get; set; } = 1;
        protected int PagesCount { get; private set; }

        /// <summary>
        /// The default range runs from the start of the day one month ago to the end of today;
        /// OnChangeSelectedCompany resets to the same values.
        /// </summary>
        protected DateTime From { get; set; } = DateTimeUtils.StartOfDay(DateTime.Now.AddMonths(-1));
        protected DateTime To { get; set; } = DateTimeUtils.EndOfDay(DateTime.Now);

        protected FilterReceiptsModel ReceiptFilterModel { get; set; } = new FilterReceiptsModel();

        /// <summary>
        /// Zero means no register is selected; SetFilterData then builds an empty filter model
        /// instead of a paged one.
        /// </summary>
        protected long SelectedFiscalNumberPrro { get; set; }
        protected List<long> FiscalNumbersPrro = new List<long>();

        protected List<XmlEntityType> SelectedTypes { get; set; } = new List<XmlEntityType>();
        protected IEnumerable<XmlEntityType> DocumentTypes = new List<XmlEntityType>();

        protected List<InternalFilterReceiptItem> Receipts { get; set; }

        protected string ErrorMessage { get; set; } = string.Empty;

        protected InternalFilterReceiptItem SelectedReceipt { get; set; }
        protected IRegistrarEntry LoadReport { get; set; }
        protected ReportType ReportType { get; set; }
        protected string TooltipHoverClass { get; set; } = string.Empty;
        protected string TooltipErrorMessage { get; set; } = string.Empty;

        protected ProgressStatusModel ProgressStatus { get; set; }

        protected bool IsLoading { get; set; } = false;
        protected bool IsNeedToShowReport { get; set; } = false;
        protected bool IsNeedToLoadFile { get; set; } = false;
        protected bool IsNeedToLoadReceipts { get; set; } = false;

        /// <summary>
        /// Page size, read from the "ReceiptsCount" setting on first render and set to 10 when that
        /// value is missing or not positive. It stays 0 until then.
        /// </summary>
        private int ReceiptsCount { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Interceptor.RegisterEvent();
            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsLoading = true;
                StateHasChanged();

                // Subscribed once, on first render; Dispose removes the same handler.
                AppState.OnChangeSelectedCompany += OnChangeSelectedCompany;

                ReceiptsCount = Configuration.GetValue<int>("ReceiptsCount");
                ReceiptsCount = ReceiptsCount > 0 ? ReceiptsCount : 10;

                DocumentTypes = Enum.GetValues(typeof(XmlEntityType)).Cast<XmlEntityType>();

                // The order matters: LoadCheckouts fills FiscalNumbersPrro, which LoadFilterData
                // checks, and LoadFilterData sets ReceiptFilterModel, which LoadReceiptsByFilter
                // sends.
                await LoadCheckouts();
                await LoadFilterData();
                await LoadReceiptsByFilter();

                IsLoading = false;
                StateHasChanged();
            }

            // This runs after every render, so each render that happens while a message is shown
            // starts another five-second clearing timer.
            if (!string.IsNullOrEmpty(ErrorMessage))
                ErrorMessageTimeout();

            await base.OnAfterRenderAsync(firstRender);
        }
        protected async Task AddDocumentTypeItem(ChangeEventArgs args)
        {
            // Enum.Parse throws if the value is neither a member name nor a number of the enum. A
            // parsed value of -1 is ignored.
            XmlEntityType xmlEntityType = Enum.Parse<XmlEntityType>(args.Value.ToString());

            if (xmlEntityType == (XmlEntityType)(-1))
                return;

            // A type that is already selected is not added twice. The list change does not rebuild
            // the filter; it takes effect the next time SetFilterData runs.
            if (!SelectedTypes.Any(item => item.Equals(xmlEntityType)))
                SelectedTypes.Add(xmlEntityType);

            await IJSRuntime.InvokeVoidAsync("PRRO.ClearSelect", "multiSelect");
        }

        protected void RemoveFilterItem(XmlEntityType xmlEntityType)
        {
            SelectedTypes.Remove(xmlEntityType);
            StateHasChanged();
        }

        protected async Task SelectFiscalNumberStateChanged(ChangeEventArgs args)
        {
            IsLoading = true;
            await InvokeAsync(StateHasChanged);

            // A value that is not a number leaves the current register unchanged; for example,
            // "abc" fails TryParse, fiscalNumber stays null, and the filter is rebuilt with the
            // previous register.
            bool isConverted = long.TryParse(args.Value.ToString(), out long result);
            var fiscalNumber = isConverted ? result : default(long?);

            if (fiscalNumber != null)
                SelectedFiscalNumberPrro = (long)fiscalNumber;

            await SetFilterData();
            await LoadReceiptsByFilter();

            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        protected async void HandleDateChange()
        {
            // Equal dates are allowed, since SetFilterData widens them to the start and end of the
            // day. A reversed range sets the localization key as the message and skips the reload.
            if (From > To)
            {
                ErrorMessage = "date_range_error";

                await InvokeAsync(StateHasChanged);
                return;
            }

            IsLoading = true;
            await InvokeAsync(StateHasChanged);

            await SetFilterData();
            await LoadReceiptsByFilter();

            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        protected async Task ChangePage(int page)
        {
            IsLoading = true;
            await InvokeAsync(StateHasChanged);

            Page = page;
            await SetFilterData();
            await LoadReceiptsByFilter();

            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Restores the saved filter. It falls back to a fresh filter when there are no active
        /// registers, when nothing is saved, or when the saved company or register no longer
        /// matches.
        /// </summary>
        private async Task LoadFilterData()
        {
            if (!FiscalNumbersPrro.Any())
                return;

            ProtectedBrowserStorageResult<FilterReceiptsModel> filterDataResponse = await LocalStorage.GetAsync<FilterReceiptsModel>("FilterReceiptsModel");

            FilterReceiptsModel receiptFilter = filterDataResponse.Value;

            if (receiptFilter == null)
            {
                await SetFilterData();
                StateHasChanged();
                return;
            }

            // A filter saved under another company is discarded together with the rest of local
            // storage except the token, and is then replaced by the current defaults.
            if (AppState.SelectedCompany?.Id.ToString() != receiptFilter.CompanyId)
            {
                await LocalStorage.ClearLocalStorageWithoutToken();
                await SetFilterData();
                StateHasChanged();

                return;
            }

            // Only the first saved register number is compared. If it is not among the active
            // registers, FirstOrDefault returns 0, which counts as not found.
            long receiptFilterFiscalNumbers = FiscalNumbersPrro.FirstOrDefault(x => x == receiptFilter.RegistrarFiscalNumbers.FirstOrDefault());

            if (receiptFilterFiscalNumbers == default)
            {
                await SetFilterData();

                await LocalStorage.ClearLocalStorageWithoutToken();

                StateHasChanged();
                return;
            }

            this.SelectedFiscalNumberPrro = receiptFilterFiscalNumbers;

            SelectedTypes = receiptFilter.DocumentTypes;
            // For example, Skip 20 with ReceiptsCount 10 gives page 3. If the configured page size
            // has changed since the filter was saved, the derived page changes with it.
            Page = receiptFilter.Skip / ReceiptsCount + 1;
            From = receiptFilter.From ?? From;
            To = receiptFilter.To ?? To;

            // The saved Skip, Take and dates are used as stored rather than recomputed, so the
            // first request uses the saved Take even if ReceiptsCount is now different. This
            // restored model is not written back to storage.
            ReceiptFilterModel = new FilterReceiptsModel
            {
                Skip = receiptFilter.Skip,
                Take = receiptFilter.Take,
                From = receiptFilter.From,
                To = receiptFilter.To,
                DocumentTypes = receiptFilter.DocumentTypes,
                CompanyId = AppState.SelectedCompany.Id.ToString(),
                RegistrarFiscalNumbers = new List<long> { SelectedFiscalNumberPrro },
            };
        }

        /// <summary>
        /// Fire-and-forget: the caller does not wait. The message is cleared five seconds later and
        /// the page re-renders.
        /// </summary>
        private async void ErrorMessageTimeout()
        {
            if (string.IsNullOrEmpty(ErrorMessage))
                return;

            await Task.Delay(5000);

            ErrorMessage = string.Empty;

            await InvokeAsync(StateHasChanged);
        }

        private async Task SetFilterData()
        {
            // With no register there is no paging, and nothing is written to storage.
            if (SelectedFiscalNumberPrro == 0)
            {
                ReceiptFilterModel = new FilterReceiptsModel();
                return;
            }

            // For example, Page 3 with ReceiptsCount 10 gives Skip 20 and Take 10; From and To are
            // widened to whole days.
            ReceiptFilterModel = new FilterReceiptsModel
            {
                Skip = (Page - 1) * ReceiptsCount,
                Take = ReceiptsCount,
                From = DateTimeUtils.StartOfDay(From),
                To = DateTimeUtils.EndOfDay(To),
                DocumentTypes = SelectedTypes,
                CompanyId = AppState.SelectedCompany.Id.ToString(),
                RegistrarFiscalNumbers = new List<long> { SelectedFiscalNumberPrro },
            };

            await LocalStorage.SetAsync("FilterReceiptsModel", ReceiptFilterModel);
        }

        private async Task LoadReceiptsByFilter()
        {
            InternalFilterReceiptsResultModel? result = await ReceiptService.GetAllByFilter(ReceiptFilterModel);
            Receipts = result?.Receipts ?? new List<InternalFilterReceiptItem>();

            // For example, TotalCount 25 with a page size of 10 gives 3 pages. A null result
            // counts as a total of 1, which gives one page; a TotalCount of 0 gives 0 pages.
            PagesCount = (int)Math.Ceiling((double)(result?.TotalCount ?? 1) / ReceiptsCount);
        }

        private async Task LoadCheckouts()
        {
            // A null reply from the service counts as no registers. Only active registers are
            // kept, and the first one becomes the selection, or 0 when there are none.
            List<CheckoutViewModel> checkouts = await CheckOutService.GetAll() ?? new List<CheckoutViewModel>();

            FiscalNumbersPrro = new List<long>(checkouts.Where(s => s.IsActive)
                .Select(s => s.FiscalNumber));

            SelectedFiscalNumberPrro = FiscalNumbersPrro.FirstOrDefault();
        }

        protected async Task<IEnumerable<InternalFilterReceiptItem>> SearchReceipt(string searchText)
        {
            var response = await ReceiptService.SearchReceipts(searchText);

            // Feeds the search box; a null reply becomes an empty list.
            return response ?? new List<InternalFilterReceiptItem>();
        }

        protected void HandleSearch(InternalFilterReceiptItem? receipt)
        {
            if (receipt is null) return;

            SelectedReceipt = receipt;

            var registrarEntry = receipt.RegistrarEntry;

            // Z reports open in the report popup. Other entries go to GoToPage, which does not
            // navigate for revoked receipts.
            if (registrarEntry.Head.IsZReport)
                ShowReport(ReportType.ZReport, SelectedReceipt.RegistrarEntry);
            else
                GoToPage(registrarEntry.Head.FiscalNumber, registrarEntry.Head.FiscalrroNumber, registrarEntry.Head.IsZReport, receipt.Revoked);
        }

        /// <summary>
        /// Asks the service to build a JPG archive for the current filter, polls its progress once
        /// a second, and then downloads and saves the file.
        /// </summary>
        protected async Task DownloadReceipt()
        {
            IsNeedToLoadReceipts = true;
            StateHasChanged();

            string? filePath = await ReceiptService.GetJpgByFilter(ReceiptFilterModel);

            if (string.IsNullOrWhiteSpace(filePath))
            {
                ErrorMessage = Localizer["error_load_jpg_receipts"].Value;

                ClosePopup();
                StateHasChanged();
                return;
            }
            else
            {
                // The loop ends when progress comes back null, or when the status is Error or
                // Done. Every exit falls through to the download below, including an Error status.
                while (true)
                {
                    ProgressStatusModel? status = await ReceiptService.GetProgress();

                    if (status is null)
                    {
                        break;
                    }
                    else
                    {
                        ProgressStatus = status;
                        StateHasChanged();
                    }

                    if (status.StatusType == RestoreStatusType.Error
                        || status.StatusType == RestoreStatusType.Done)
                    {
                        // Only the first reported error is shown.
                        if (status.Errors.Any())
                            ErrorMessage = status.Errors.First().Value;

                        ClosePopup();
                        StateHasChanged();

                        break;
                    }

                    await Task.Delay(1000);
                }
            }

            var file = await ReceiptService.DownloadFile(filePath);

            if (file is not null && file.Any())
            {
                // The file name is built from the filter's From and To dates, each in dd/MM/yyyy
                // format.
                await FileUtil.SaveAs(IJSRuntime, $"{ReceiptFilterModel.From:dd/MM/yyyy}-{ReceiptFilterModel.To:dd/MM/yyyy}.zip", file);
                return;
            }

            ErrorMessage = Localizer["error_load_file"].Value;
            StateHasChanged();
        }

        protected string GetDisplayClassByReceipt(InternalFilterReceiptItem receiptItem)
        {
            // A revoked receipt takes precedence, so a revoked Z report is styled as "revoked".
            if (receiptItem.Revoked)
                return "revoked";

            if (receiptItem.RegistrarEntry.Head.IsZReport)
                return "report";

            return string.Empty;
        }

        protected void GoToPage(string receiptFiscalNumber, long prroFiscalNumber, bool isZReport = false, bool revoked = false)
        {
            if (isZReport || revoked)
                return;

            // The model is serialized to JSON and placed directly in the route path of the receipt
            // view.
            GetReceiptModel booby = new GetReceiptModel
            {
                PrroFiscalNumber = prroFiscalNumber,
                ReceiptFiscalNumber = receiptFiscalNumber,
                IsNeedToUseConvertors = false
            };

            var paramOne = Newtonsoft.Json.JsonConvert.SerializeObject(booby);

            NavigationManager.NavigateTo($"/receiptViewOne/{paramOne}");
        }

        protected void ShowReport(ReportType reportType, IRegistrarEntry report)
        {
            // For a Z report, a filter whose From is not before its To is rejected through the
            // error service instead of opening the popup.
            if (reportType == ReportType.ZReport
                && ReceiptFilterModel.From != null
                && ReceiptFilterModel.To != null
                && ReceiptFilterModel.From.Value >= ReceiptFilterModel.To.Value)
            {
                TooltipErrorMessage = "date_range_error";
                ErrorMessageHandlingService.Invoke(TooltipErrorMessage);
                StateHasChanged();
            }
            else
            {
                LoadReport = report;
                ReportType = reportType;
                IsNeedToShowReport = true;
                StateHasChanged();
            }
        }

        protected void DownloadReport(ReportType reportType, IRegistrarEntry report)
        {
            // Same range check as ShowReport, but on success it opens the download flow instead of
            // the viewer.
            if (reportType == ReportType.ZReport
                && ReceiptFilterModel.From != null
                && ReceiptFilterModel.To != null
                && ReceiptFilterModel.From.Value >= ReceiptFilterModel.To.Value)
            {
                TooltipErrorMessage = "date_range_error";
                ErrorMessageHandlingService.Invoke(TooltipErrorMessage);
                StateHasChanged();
            }
            else
            {
                ReportType = reportType;
                LoadReport = report;
                IsNeedToLoadFile = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Closes every popup flag at once, including the archive-download progress started by
        /// DownloadReceipt.
        /// </summary>
        protected void ClosePopup()
        {
            IsNeedToLoadFile = false;
            IsNeedToShowReport = false;
            IsNeedToLoadReceipts = false;

            StateHasChanged();

            LoadReport = null;
        }

        /// <summary>
        /// A company switch reselects the first active register and resets page, types and dates to
        /// their defaults. It then saves the new filter and reloads, ignoring any filter stored
        /// earlier.
        /// </summary>
        private async Task OnChangeSelectedCompany()
        {
            IsLoading = true;
            await InvokeAsync(StateHasChanged);

            await LoadCheckouts();
            Page = 1;
            SelectedTypes = new List<XmlEntityType>();
            From = DateTimeUtils.StartOfDay(DateTime.Now.AddMonths(-1));
            To = DateTimeUtils.EndOfDay(DateTime.Now);

            await SetFilterData();
            await LoadReceiptsByFilter();

            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // AppState is reached through its type rather than injected, so the handler must be
            // removed here or the shared event keeps pointing at a disposed component.
            AppState.OnChangeSelectedCompany -= OnChangeSelectedCompany;
            Interceptor.DisposeEvent();
        }
    }
}
