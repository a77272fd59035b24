/*
 * Blazor popup logic that gathers a target date, a time, a cycle type and an order-number range
 * into one ChangeDocumentsTimestampModel and submits it through SupportService. OnInitialized
 * fills in the company and fiscal number first, input handlers update the model field by field,
 * and a successful submit closes the popup through the parent's ClosePopup callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class SupportUpdateDateTimeBase : ComponentBase
    {
        [Parameter]
        public EventCallback ClosePopup { get; set; }
        [Parameter]
        public List<SupportReceiptModel> OfflineReceipts { get; set; }
        [Parameter]
        public long PrroFiscalNum { get; set; }

        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected SupportService SupportService { get; set; }

        protected string Title { get; set; } = "Змінити час чеків";
        protected ChangeDocumentsTimestampModel ChangeSettings { get; set; } = new ChangeDocumentsTimestampModel();
        protected DateTime Date { get; set; } = DateTime.Now;
        protected DateTime Time { get; set; } = DateTime.Now;

        protected override void OnInitialized()
        {
            // Reads the currently selected company, so one must be selected before the popup
            // renders.
            ChangeSettings.CompanyId = AppState.SelectedCompany.Id;
            ChangeSettings.PrroFiscalNumber = PrroFiscalNum;

            base.OnInitialized();
        }

        protected async Task UpdateReceipts()
        {
            // Takes year, month and day from Date and hour, minute and second from Time, which
            // drops any milliseconds.
            ChangeSettings.InitialTimestamp = new DateTime(Date.Year, Date.Month, Date.Day, Time.Hour, Time.Minute, Time.Second);

            var res = await SupportService.ChangeDocumentsTimestamp(ChangeSettings);

            // A false result leaves the popup open so the user can retry.
            if (res)
                await ClosePopup.InvokeAsync();
        }

        protected void HandleCycleTypeChange(ChangeEventArgs args)
        {
            var isInt = int.TryParse(args.Value.ToString(), out int value);

            // Non-numeric input such as "abc" falls back to CycleType.X.
            ChangeSettings.CycleType = isInt ? (CycleType)value : CycleType.X;
        }

        protected void HandleFirstFiscalNumChange(ChangeEventArgs args)
        {
            var isInt = int.TryParse(args.Value.ToString(), out int value);

            // Unparsable input resets the bound to 0.
            ChangeSettings.OrderNumberFrom = isInt ? value : 0;
        }

        protected void HandleLastFiscalNumChange(ChangeEventArgs args)
        {
            var isInt = int.TryParse(args.Value.ToString(), out int value);

            ChangeSettings.OrderNumberTo = isInt ? value : 0;
        }

        protected void Close()
        {
            // Fires the close callback without awaiting it.
            ClosePopup.InvokeAsync();
        }
    }
}
