using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.FilteringModels;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.PRRO;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Interfaces;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// Code-behind for the reports page. A manager picks a user and gets that user's X report (for
    /// an open shift), a periodic report for a register and date range, or restores a register's
    /// receipts from the tax server; a cashier gets the X report of his own shift.
    /// </summary>
    public class ReportsBase : ComponentBase, IDisposable
    {
        [Parameter] public int Page { get; set; }

        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorage { get; set; }
        [Inject] protected IUserService UserService { get; set; }
        [Inject] protected IReportService ReportService { get; set; }
        [Inject] protected ICheckOutService CheckOutService { get; set; }
        [Inject] protected IPRROService PRROService { get; set; }
        [Inject] protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }

        protected bool IsLoading { get; set; } = true;
        protected List<UserViewModel> Users { get; set; }
        protected UserViewModel SelectedUser { get; set; }
        protected List<CheckoutViewModel> CheckOutList { get; set; }
        protected IRegistrarEntry CurrentXReport { get; set; }

        protected ReportFilterModel ReportFilterModel { get; set; } = new ReportFilterModel();
        protected RestoreReceipts RestoreReceiptsModel { get; set; } = new RestoreReceipts();
        protected ProgressStatusModel RestoreStatus { get; set; }

        protected ReportType ReportType { get; set; }
        protected IRegistrarEntry LoadReport { get; set; }
        protected bool IsNeedToLoadFile { get; set; }
        protected bool IsNeedToShowReport { get; set; }
        protected bool IsNeedToRestore { get; set; }

        protected string TooltipHoverClass { get; set; } = string.Empty;
        protected string TooltipErrorMessage { get; set; } = string.Empty;

        protected override async Task OnInitializedAsync()
        {
            // Removed in Dispose.
            AppState.OnChangeSelectedCompany += OnChangeSelectedCompany;
            await LoadData();
        }

        private async Task LoadData()
        {
            IsLoading = true;
            SelectedUser = null;
            CurrentXReport = null;

            var token = (await LocalStorage.GetAsync<TokenModel>("TokenModel")).Value;
            // A cashier sees the X report of his own open shift; the others choose a user first.
            if (token?.Role == "CASHIER")
                CurrentXReport = await ReportService.GetXReport(null);
            else
                Users = await UserService.GetAll(token) ?? new List<UserViewModel>();

            CheckOutList = await CheckOutService.GetAll();
            IsLoading = false;
        }

        protected async Task SelectUser(ChangeEventArgs e)
        {
            // The first option ("all_users") carries no id and clears the choice.
            SelectedUser = Users.FirstOrDefault(user => user.Id.ToString() == e.Value?.ToString());
            RestoreReceiptsModel.UserId = SelectedUser?.Id;
            // Only a user with an open shift has an X report.
            CurrentXReport = SelectedUser?.IsShiftOpen == true ? await ReportService.GetXReport(SelectedUser.Id) : null;
        }

        protected void SelectCheckOutChanged(ChangeEventArgs e)
        {
            RestoreReceiptsModel.FiscalNumber = long.TryParse(e.Value?.ToString(), out var fiscalNumber) ? fiscalNumber : null;
        }

        protected void PeriodicReportSelectCheckOutChanged(ChangeEventArgs e)
        {
            ReportFilterModel.FiscalNumberPRRO = long.TryParse(e.Value?.ToString(), out var fiscalNumber) ? fiscalNumber : null;
        }

        protected void HandlePeriodicReportDateChange()
        {
            TooltipErrorMessage = ReportFilterModel.StartDate > ReportFilterModel.EndDate ? "date_range_error" : string.Empty;
        }

        /// <summary>
        /// Opens the download popup. A periodic report needs a register and an ordered date range.
        /// </summary>
        protected void DownLoadReport(ReportType reportType, IRegistrarEntry report)
        {
            if (!CanOpenReport(reportType, report))
                return;

            ReportType = reportType;
            LoadReport = report;
            IsNeedToLoadFile = true;
        }

        protected void ShowReport(ReportType reportType, IRegistrarEntry report)
        {
            if (!CanOpenReport(reportType, report))
                return;

            ReportType = reportType;
            LoadReport = report;
            IsNeedToShowReport = true;
        }

        private bool CanOpenReport(ReportType reportType, IRegistrarEntry report)
        {
            if (reportType != ReportType.PeriodicReport)
            {
                // The popups are given the register of the page's filter; for an X report it is
                // the one the report was made on.
                ReportFilterModel.FiscalNumberPRRO ??= report.Head.FiscalrroNumber;
                return true;
            }

            if (ReportFilterModel.FiscalNumberPRRO == null)
                return false;

            if (ReportFilterModel.StartDate > ReportFilterModel.EndDate)
            {
                TooltipErrorMessage = "date_range_error";
                ErrorMessageHandlingService.Invoke(TooltipErrorMessage);
                return false;
            }

            // The date input gives the chosen day at 00:00; the range takes that whole day.
            ReportFilterModel.EndDate = DateTimeUtils.EndOfDay(ReportFilterModel.EndDate);
            return true;
        }

        /// <summary>
        /// Starts restoring the chosen register's receipts for the date range and shows the
        /// progress, polled once a second, until the server reports the end.
        /// </summary>
        protected async Task RestoreReceipts()
        {
            if (RestoreReceiptsModel.FiscalNumber == null)
                return;

            RestoreStatus = null;
            IsNeedToRestore = true;
            StateHasChanged();

            if (!await PRROService.RestoreReceipts(RestoreReceiptsModel))
            {
                IsNeedToRestore = false;
                return;
            }

            while (IsNeedToRestore)
            {
                var status = await PRROService.GetRestoreStatus();
                if (status == null)
                    break;

                RestoreStatus = status;
                StateHasChanged();
                if (status.StatusType is RestoreStatusType.Done or RestoreStatusType.Error)
                    break;

                await Task.Delay(1000);
            }
        }

        protected void ClosePopup()
        {
            IsNeedToLoadFile = false;
            IsNeedToShowReport = false;
            IsNeedToRestore = false;
            LoadReport = null;
        }

        private async Task OnChangeSelectedCompany()
        {
            await InvokeAsync(async () =>
            {
                await LoadData();
                StateHasChanged();
            });
        }

        public void Dispose()
        {
            AppState.OnChangeSelectedCompany -= OnChangeSelectedCompany;
        }
    }
}
