/*
 * Popup base for creating a support document by hand. On initialization it prepares a
 * CreateSupportReceiptModel from the PRRO fiscal number and offline session parameters. It also
 * loads the users other than admins and, when a fiscal number is given, the shifts recorded for
 * it. The select handlers fill in the rest: SetReceiptType builds an empty document shaped for the
 * chosen type into SupportReceipt, and UserSelect and ShiftSelect record the user and shift.
 * CreateReceipt checks the model and the document's fiscal number, maps the type to a document
 * type and subtype, sends the model through SupportService and closes the popup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Shift;
using System.Security.Claims;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;

public class SupportCreateBase : ComponentBase
{
    [Parameter]
    public EventCallback ClosePopup { get; set; }

    [Parameter]
    public string Title { get; set; } = "Створити чек";

    [Parameter]
    public long? OfflineSessionId { get; set; }

    [Parameter]
    public long? FiscalNumberRro { get; set; }

    [Inject]
    protected IStringLocalizer<App> Localizer { get; set; }

    [Inject]
    protected SupportService SupportService { get; set;}

    [Inject]
    protected IUserService UserService { get; set;}

    [Inject]
    protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set;}

    /// <summary>
    /// Holds the skeleton built by SetReceiptType and stays null until a type is picked.
    /// CreateReceipt's null-conditional fiscal number check turns that case into an error message.
    /// </summary>
    public IRegistrarEntry SupportReceipt { get; set; }
    public CreateSupportReceiptModel Create { get; set; }
    public XmlEntityType? ReceiptType { get; set; }
    public List<UserViewModel> Users { get; set; }
    public List<ShiftEntity> Shifts { get; set; }
    public Guid? SelectedShift { get; set; } = null;

    protected override async Task OnInitializedAsync()
    {
        // A fresh model is built on each initialization, so nothing from an earlier use of the
        // popup carries over.
        Create = new CreateSupportReceiptModel();
        Create.FiscalNumberPrro = FiscalNumberRro;
        Create.OfflineSessionId = OfflineSessionId;

        var usersAll = await UserService.GetAll();
        // Users whose RoleName is exactly ADMIN are left out; the comparison is case-sensitive.
        Users = usersAll.Where(s => s.RoleName != "ADMIN").ToList() ?? new List<UserViewModel>();
        
        // Without a fiscal number, Shifts stays null and no shift list is loaded.
        if (FiscalNumberRro.HasValue)
            Shifts = await SupportService.GetAllShifts(FiscalNumberRro);

        StateHasChanged();
        await base.OnInitializedAsync();
    }

    protected void SetReceiptType(ChangeEventArgs args)
    {
        // The select value is the numeric value of an XmlEntityType. A non-numeric value clears
        // ReceiptType but leaves any earlier SupportReceipt in place. A number that is not a
        // defined member is still cast and reaches the last branch.
        bool parsed = int.TryParse(args.Value.ToString(), out var index);

        if (!parsed)
        {
            ReceiptType = null;
            return;
        }

        var entity = (XmlEntityType)index;
        ReceiptType = entity;

        if (ReceiptType == XmlEntityType.ZReport)
        {
            // The head gets today's date and the current time. Both sales and refunds start with
            // empty, non-null pay-form and tax lists.
            SupportReceipt = new ZReportContent()
            {
                Head = new ZReportHead() { Date = DateTime.Today, Time = DateTime.Now},
                Body = new ZReportBody(),
                Refunds = new ZReportPay()
                {
                    PayForms = new List<ZReportPayForm>(),
                    Taxes = new List<ZReportTax>()
                },
                Sales = new ZReportPay()
                {
                    PayForms = new List<ZReportPayForm>(),
                    Taxes = new List<ZReportTax>()
                }
            };
        }
        else if (ReceiptType == XmlEntityType.Receipt || ReceiptType == XmlEntityType.RefundReceipt)
        {
            // Sale and refund receipts get every section created. Service deposit and issue
            // documents get only a head and a total. Any other type, such as shift or offline
            // markers, gets only a head.
            SupportReceipt = new Prro.Documents.Models.Receipt.ReceiptBase()
            {
                Head = new Prro.Documents.Models.Receipt.ReceiptHead() { Date = DateTime.Today, Time = DateTime.Now},
                Body = new List<Prro.Documents.Models.Receipt.ReceiptBodyItem>(),
                Pay = new List<Prro.Documents.Models.Receipt.ReceiptPayItem>(),
                Ptks = new Prro.Documents.Models.Receipt.ReceiptPtks(),
                Tax = new List<Prro.Documents.Models.Receipt.ReceiptTaxItem>(),
                Total = new Prro.Documents.Models.Receipt.ReceiptTotal()
            };
        }
        else if (ReceiptType == XmlEntityType.ServiceDeposit || ReceiptType == XmlEntityType.ServiceIssue)
        {
            SupportReceipt = new Prro.Documents.Models.Receipt.ReceiptBase()
            {
                Head = new Prro.Documents.Models.Receipt.ReceiptHead() { Date = DateTime.Today, Time = DateTime.Now },
                Total = new Prro.Documents.Models.Receipt.ReceiptTotal()
            };
        }
        else
        {
            SupportReceipt = new Prro.Documents.Models.Receipt.ReceiptBase()
            {
                Head = new Prro.Documents.Models.Receipt.ReceiptHead() { Date = DateTime.Today, Time = DateTime.Now }
            };
        }
    }

    protected async Task CreateReceipt()
    {
        // Zero counts as unselected for the fiscal number and the session id. The user must have
        // been picked through UserSelect.
        if (Create.FiscalNumberPrro == 0 || Create.OfflineSessionId == 0 || Create.UserId == null)
        {
            ErrorMessageHandlingService.Invoke("Виберіть фіскальнтй номер прро, офлайн сесію, та користувача");
            return;
        }

        // Also catches the case where no type has been chosen yet, because SupportReceipt is then
        // null.
        if (string.IsNullOrWhiteSpace(SupportReceipt?.Head?.FiscalNumber))
        {
            ErrorMessageHandlingService.Invoke("Введіть фіскальний номер чеку \"повиннен бути унікалним\"");
            return;
        }

        Create.RegistrarEntry = SupportReceipt;

        // Only receipt heads carry a refund number; a Z report head leaves it at default.
        Create.RefundNumber = SupportReceipt.Head is Prro.Documents.Models.Receipt.ReceiptHead receiptHead ? receiptHead.RefundNumber : default;

        // Cleared on every attempt, so a shift picked earlier reaches the server only when the
        // type is a Z report.
        Create.ShiftId = null;
        
        // Receipt-like types are all sent as SaleGoods, with a subtype that tells them apart.
        // Shift and offline types use their own DocumentType with the CheckGoods subtype. The Z
        // report case sets only the shift and leaves DocumentType and subtype as they already are
        // on Create.
        switch (ReceiptType)
        {
            case XmlEntityType.Receipt:
                Create.DocumentType = DocumentType.SaleGoods;
                Create.CheckDocumentSubType = CheckDocumentSubType.CheckGoods;
                break;
            case XmlEntityType.RefundReceipt:
                Create.DocumentType = DocumentType.SaleGoods;
                Create.CheckDocumentSubType = CheckDocumentSubType.ReturnGoods;
                break;
            case XmlEntityType.ServiceDeposit:
                Create.DocumentType = DocumentType.SaleGoods;
                Create.CheckDocumentSubType = CheckDocumentSubType.ServiceDeposit;
                break;
            case XmlEntityType.ServiceIssue:
                Create.DocumentType = DocumentType.SaleGoods;
                Create.CheckDocumentSubType = CheckDocumentSubType.ServiceIssue;
                break;
            case XmlEntityType.OpenShift:
                Create.DocumentType = DocumentType.OpenShift;
                Create.CheckDocumentSubType = CheckDocumentSubType.CheckGoods;
                break;
            case XmlEntityType.CloseShift:
                Create.DocumentType = DocumentType.CloseShift;
                Create.CheckDocumentSubType = CheckDocumentSubType.CheckGoods;
                break;
            case XmlEntityType.OfflineBegin:
                Create.DocumentType = DocumentType.OfflineBegin;
                Create.CheckDocumentSubType = CheckDocumentSubType.CheckGoods;
                break;
            case XmlEntityType.OfflineEnd:
                Create.DocumentType = DocumentType.OfflineEnd;
                Create.CheckDocumentSubType = CheckDocumentSubType.CheckGoods;
                break;
            case XmlEntityType.ZReport:
                Create.ShiftId = SelectedShift;
                break;
        }

        // The popup closes once this call returns, whatever the call returned.
        var receiptCreateRes = await SupportService.CreateReceipt(Create);
        StateHasChanged();

        Close();
    }

    protected void UserSelect(ChangeEventArgs args)
    {
        // A value that is not a GUID clears the user, and CreateReceipt then rejects the model. A
        // valid id is stored as a string in its default hyphenated form.
        var parsed = Guid.TryParse(args.Value.ToString(), out var pickedUserId);

        Create.UserId = parsed ? pickedUserId.ToString() : null;
    }

    protected void ShiftSelect(ChangeEventArgs args)
    {
        var value = args.Value.ToString();
        // An empty value and the placeholder option text both mean no shift. Any other value must
        // parse as a GUID, otherwise Guid.Parse throws.
        if (!string.IsNullOrEmpty(value) && value != "Вибрати Shift Id")
            SelectedShift = Guid.Parse(value);
        else
            SelectedShift = null;
    }

    protected void Close()
    {
        ClosePopup.InvokeAsync();
    }
}
