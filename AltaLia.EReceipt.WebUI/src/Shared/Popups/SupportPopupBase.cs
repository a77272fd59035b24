/*
 * Popup base for inspecting, editing and deleting an existing support document. On initialization
 * it splits SupportReceipt.Document by its head's IsZReport flag into either ZReport or Receipt,
 * and sets a title from the document type. UpdateDocument sends whichever of the two is in use to
 * SupportService, and Delete removes the document by its fiscal numbers. A successful operation
 * closes the popup. A failure reports a message through the error service and leaves the popup
 * open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Enums;
using System;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

public class SupportPopupBase : ComponentBase
{
    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public EventCallback ClosePopup { get; set; }

    [Parameter]
    public EventCallback ReloadReceipts { get; set; }

    [Parameter]
    public SupportReceiptModel SupportReceipt { get; set; }

    [Parameter]
    public ZReportContent ZReport { get; set; }

    [Parameter]
    public ReceiptBase Receipt { get; set; }

    [Inject]
    protected IStringLocalizer<App> Localizer { get; set; }

    [Inject]
    protected SupportService SupportService { get; set; }

    [Inject]
    protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; } = default;

    public bool DeleteSignedData { get; set; }

    protected override Task OnInitializedAsync()
    {
        // The casts rely on the flag matching the concrete type. A Z report head must belong to a
        // ZReportContent and any other head to a ReceiptBase; otherwise the cast throws
        // InvalidCastException.
        if (SupportReceipt.Document.Head.IsZReport)
        {
            ZReport = (ZReportContent)SupportReceipt.Document;
            // Overwrites any Title passed in as a parameter. SetReceiptTitle does the same for
            // receipts, except when the type matches none of its cases.
            Title = "Z звіт - " + ZReport.Head.FiscalNumber;
        }
        else
        {
            Receipt = (Prro.Documents.Models.Receipt.ReceiptBase)SupportReceipt.Document;
            SetReceiptTitle();
        }
        return base.OnInitializedAsync();
    }

    protected async Task ZReportUpdate(ZReportContent zReport)
    {
        var res = await SupportService.UpdateReceipt(zReport);
        if (res)
            Close();
        else
            ErrorMessageHandlingService?.Invoke("Помилка під час оновлення звіту " + zReport.Head.FiscalNumber);
        StateHasChanged();
    }

    protected async Task CheckGoodsUpdate()
    {
        var res = await SupportService.UpdateReceipt(Receipt);
        if (res)
            Close();
        else
            ErrorMessageHandlingService?.Invoke("Помилка під час оновлення чеку " + Receipt.Head.FiscalNumber);
        StateHasChanged();
    }

    protected async Task UpdateDocument()
    {
        // Repeats the IsZReport check from initialization, so it sends the same object the popup
        // split out and the markup edited.
        Task task = SupportReceipt.Document.Head.IsZReport ? ZReportUpdate(ZReport) : CheckGoodsUpdate();
        await task;
    }

    /// <summary>
    /// DeleteSignedData is read when this runs, so the value set at the moment the user confirms is
    /// what gets sent. On success the popup is closed before the parent is asked to reload its
    /// receipts.
    /// </summary>
    protected async void Delete(string fiscalNumber, long prroFiscalNumber)
    {
        var deleteModel = new GetSupportReceipt()
        {
            FiscalNumber = fiscalNumber,
            FiscalPrroNumber = prroFiscalNumber,
            DeleteSignedData = DeleteSignedData
        };
        var res = await SupportService.Delete(deleteModel);
        if (res)
        {
            Close();
            await ReloadReceipts.InvokeAsync();
            StateHasChanged();
        }
        else
        {
            ErrorMessageHandlingService?.Invoke("Помилка під час видалення чеку " + fiscalNumber);
            StateHasChanged();
        }
    }

    private void SetReceiptTitle()
    {
        // The head is cast again to read the document type. A SaleGoods document is titled by its
        // subtype and the other listed types by type alone. Types that are not listed leave Title
        // unchanged.
        switch (((ReceiptHead)SupportReceipt.Document.Head).DocumentType)
        {
            case DocumentType.SaleGoods:
                switch (((ReceiptHead)SupportReceipt.Document.Head).DocumentSubType)
                {
                    case CheckDocumentSubType.CheckGoods:
                        Title = "Чек продажу - " + Receipt.Head.FiscalNumber;
                        break;
                    case CheckDocumentSubType.ReturnGoods:
                        Title = "Чек повернення - " + Receipt.Head.FiscalNumber;
                        break;
                    case CheckDocumentSubType.ServiceDeposit:
                        Title = "Внесення готівки - " + Receipt.Head.FiscalNumber;
                        break;
                    case CheckDocumentSubType.ServiceIssue:
                        Title = "Винесення готівки - " + Receipt.Head.FiscalNumber;
                        break;
                }
                break;
            case DocumentType.CashWithdrawal:
                Title = "Зняття готівки - " + Receipt.Head.FiscalNumber;
                break;
            case DocumentType.OpenShift:
                Title = "Відкриття зміни - " + Receipt.Head.FiscalNumber;
                break;
            case DocumentType.CloseShift:
                Title = "Закриття зміни - " + Receipt.Head.FiscalNumber;
                break;
            case DocumentType.OfflineBegin:
                Title = "Початок офлайн сесії - " + Receipt.Head.FiscalNumber;
                break;
            case DocumentType.OfflineEnd:
                Title = "Завершення офлайн сесії - " + Receipt.Head.FiscalNumber;
                break;
        }
    }

    protected void Close()
    {
        ClosePopup.InvokeAsync();
    }
}
