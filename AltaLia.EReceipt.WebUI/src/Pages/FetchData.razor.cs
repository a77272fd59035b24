/*
 * Renders the authorized receipts page. The top section is a filter form with a document-type
 * select, a select for PRRO fiscal numbers shown only when there are any, a validated date range
 * and a download button. Below it are removable chips for the chosen types, a typeahead search and
 * a virtualized receipt table with pagination, and after the main container come popups switched
 * on by flags. All state and handlers come from FetchDataBase, so this class only draws that state
 * and wires events back to it. Each receipt row is built by BuildReceiptRow.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BlazorInputFile;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.WebUI.Shared;
using Microsoft.JSInterop;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.EReceipt.WebUI.Shared.Popups;
using Microsoft.AspNetCore.Hosting;
using AltaLia.EReceipt.SharedModels.Enums;
using Blazored.Typeahead;
using Microsoft.AspNetCore.WebUtilities;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using Microsoft.Extensions.Options;
using AltaLia.EReceipt.SharedModels;
using AltaLia.Prro.Documents.Interfaces;
using System.Xml.Serialization;

namespace AltaLia.EReceipt.WebUI.Pages;

/// <summary>
/// Only authenticated users can reach this page, at the "/fetchdata" route.
/// </summary>
[Authorize]
[Route("/fetchdata")]
public class FetchData : FetchDataBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The integer passed to each builder call is a fixed sequence number that Blazor uses to
        // diff render trees. It must stay tied to its source position, so loop bodies reuse the
        // same numbers on every iteration. This outer div is closed near the end, which places the
        // popups after it as siblings.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "main-container");
        // While IsLoading is true, a single loader replaces the whole page body, including the
        // filters and the table.
        if (IsLoading)
        {
            __builder.OpenComponent<Loader>(2);
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "main-title__container");
            __builder.OpenElement(5, "h3");
            __builder.AddContent(6, Localizer["checklist"].Value);
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n        ");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "main-actions__container");
            __builder.OpenComponent<EditForm>(10);
            // The form is bound to ReceiptFilterModel, and its valid submit runs HandleDateChange
            // with the form's EditContext.
            __builder.AddAttribute(11, "Model", (object)ReceiptFilterModel);
            __builder.AddAttribute(12, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleDateChange));
            // The child content receives the form's EditContext, but the markup here does not read
            // it. Validation is handled by the validator component below.
            __builder.AddAttribute(13, "ChildContent", (RenderFragment<EditContext>)(context => __builder2 =>
            {
                // Applies the data-annotation attributes of ReceiptFilterModel, so OnValidSubmit
                // fires only when they pass. If they fail, HandleDateChange is not called.
                __builder2.OpenComponent<DataAnnotationsValidator>(14);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(15, "\r\n                    ");
                __builder2.OpenElement(16, "div");
                __builder2.AddAttribute(17, "class", "receipt-filter-block");
                __builder2.OpenElement(18, "div");
                __builder2.AddAttribute(19, "class", "user-select-form select-item");
                __builder2.OpenElement(20, "select");
                __builder2.AddAttribute(21, "id", "multiSelect");
                __builder2.AddAttribute(22, "class", "form-control");
                // A change raises AddDocumentTypeItem with ChangeEventArgs whose Value is the
                // chosen option's value as a string.
                __builder2.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, AddDocumentTypeItem));
                __builder2.OpenElement(24, "option");
                __builder2.AddAttribute(25, "disabled");
                __builder2.AddAttribute(26, "selected");
                // The placeholder option is disabled and preselected with value "-1", so it shows
                // as the prompt but cannot be picked again once the user selects a real type.
                __builder2.AddAttribute(27, "value", "-1");
                __builder2.AddContent(28, Localizer["select_receipt_type"].Value);
                __builder2.CloseElement();
                // Each document type becomes one option. Its value is the enum name produced by
                // ToString, and the same name is used as the localization key for the label.
                foreach (XmlEntityType e in DocumentTypes)
                {
                    __builder2.OpenElement(29, "option");
                    __builder2.AddAttribute(30, "value", (object)e);
                    __builder2.AddContent(31, Localizer[e.ToString()].Value);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                // The fiscal-number select is rendered only when FiscalNumbersPrro holds at least
                // one number. With an empty list this block disappears.
                if (FiscalNumbersPrro.Count > 0)
                {
                    __builder2.OpenElement(32, "div");
                    __builder2.AddAttribute(33, "class", "user-select-form select-item");
                    __builder2.OpenElement(34, "select");
                    __builder2.AddAttribute(35, "class", "form-control");
                    // A change raises SelectFiscalNumberStateChanged with the chosen number as a
                    // string in ChangeEventArgs.Value.
                    __builder2.AddAttribute(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectFiscalNumberStateChanged));
                    foreach (long i in FiscalNumbersPrro)
                    {
                        __builder2.OpenElement(37, "option");
                        __builder2.AddAttribute(38, "value", (object)i);
                        // A boolean attribute value makes Blazor emit "selected" only when true,
                        // so only the option equal to SelectedFiscalNumberPrro starts out
                        // selected.
                        __builder2.AddAttribute(39, "selected", i == SelectedFiscalNumberPrro);
                        __builder2.AddContent(40, (object)i);
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(41, "\r\n                ");
                __builder2.OpenElement(42, "label");
                __builder2.AddContent(43, Localizer["from"].Value);
                __builder2.AddMarkupContent(44, ":\r\n                ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(45, "\r\n                    ");
                __builder2.OpenComponent<InputDate<DateTime>>(46);
                __builder2.AddAttribute(47, "Value", (object)From);
                // ValueChanged writes the picked date back into From, which gives two-way binding.
                // ValueExpression tells the input which property it edits, for validation state.
                __builder2.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => From = value));
                __builder2.AddAttribute(49, "ValueExpression", (Expression<Func<DateTime>>)(() => From));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(50, "\r\n                ");
                __builder2.OpenElement(51, "label");
                __builder2.AddContent(52, Localizer["to"].Value);
                __builder2.AddMarkupContent(53, ":\r\n                ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(54, "\r\n                    ");
                __builder2.OpenComponent<InputDate<DateTime>>(55);
                __builder2.AddAttribute(56, "Value", (object)To);
                // Same two-way binding as the From input, here for the end of the range.
                __builder2.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => To = value));
                __builder2.AddAttribute(58, "ValueExpression", (Expression<Func<DateTime>>)(() => To));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(59, "\r\n                ");
                // This submit button triggers form validation, and then HandleDateChange if
                // validation passes.
                __builder2.OpenElement(60, "button");
                __builder2.AddAttribute(61, "type", "submit");
                // TooltipHoverClass is appended to the button's classes. The icon's mouse handlers
                // below set it to "mouse-over" and clear it again.
                __builder2.AddAttribute(62, "class", "date__button btn_tooltip " + TooltipHoverClass);
                __builder2.OpenElement(63, "i");
                __builder2.AddAttribute(64, "class", "icons-search");
                __builder2.AddAttribute(65, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => TooltipHoverClass = "mouse-over"));
                __builder2.AddAttribute(66, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => TooltipHoverClass = string.Empty));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(67, "\r\n                    ");
                __builder2.OpenElement(68, "div");
                __builder2.AddAttribute(69, "class", "tooltip_content ");
                // When ErrorMessage is set, it is used as a localization key and replaces the
                // default "select_by_date" tooltip text.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    __builder2.OpenElement(70, "div");
                    __builder2.AddAttribute(71, "class", "date__error-message tooltip_error");
                    __builder2.AddContent(72, Localizer[ErrorMessage].Value);
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(73, "div");
                    __builder2.AddAttribute(74, "class", "tooltip_text");
                    __builder2.AddContent(75, Localizer["select_by_date"].Value);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(76, "\r\n                    ");
                // This button is inside the EditForm and has type "button", so its click does not
                // submit the form.
                __builder2.OpenElement(77, "button");
                __builder2.AddAttribute(78, "class", "download__button");
                // Clicking runs DownloadReceipt directly, without form validation.
                __builder2.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadReceipt));
                __builder2.AddAttribute(218, "type", "button");
                __builder2.AddMarkupContent(80, "<i class=\"icons-arrow_down\"></i>");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\r\n    ");
            __builder.OpenElement(82, "div");
            __builder.AddAttribute(83, "class", "filter-container");
            __builder.OpenElement(84, "div");
            __builder.AddAttribute(85, "class", "filter-items");
            // One chip is drawn per entry in SelectedTypes. A foreach variable is a fresh variable
            // on each iteration, so each chip's cross captures and removes its own type.
            foreach (XmlEntityType item in SelectedTypes)
            {
                __builder.OpenElement(86, "div");
                __builder.AddAttribute(87, "class", "filter-item");
                __builder.OpenElement(88, "div");
                __builder.AddContent(89, Localizer[item.ToString()].Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(90, "\r\n                        ");
                __builder.OpenElement(91, "div");
                __builder.AddAttribute(92, "class", "delete-icon");
                // Passes the captured type to RemoveFilterItem. Re-rendering after the handler
                // drops the chip if the type was removed from SelectedTypes.
                __builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFilterItem(item)));
                __builder.AddMarkupContent(94, "<i class=\"icons-cross\"></i>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(95, "\r\n    ");
            __builder.OpenElement(96, "div");
            __builder.AddAttribute(97, "class", "table-container");
            // The earlier IsLoading check has already routed to the loader when true, so in this
            // branch the table loader shows while Receipts is still null.
            if (Receipts == null || IsLoading)
            {
                __builder.OpenComponent<Loader>(98);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(99, "div");
                __builder.AddAttribute(100, "class", "table-container__searching-block");
                // A typeahead whose search results and selected value are both
                // InternalFilterReceiptItem.
                __builder.OpenComponent<BlazoredTypeahead<InternalFilterReceiptItem, InternalFilterReceiptItem>>(101);
                // The typeahead calls SearchReceipt with the typed text and lists whatever items
                // it returns.
                __builder.AddAttribute(102, "SearchMethod", new Func<string, Task<IEnumerable<InternalFilterReceiptItem>>>(SearchReceipt));
                __builder.AddAttribute(103, "Value", (object)SelectedReceipt);
                // Picking a result raises HandleSearch with that item. ValueExpression points at
                // SelectedReceipt so the component can identify the bound field.
                __builder.AddAttribute(104, "ValueChanged", EventCallback.Factory.Create<InternalFilterReceiptItem>(this, HandleSearch));
                __builder.AddAttribute(105, "ValueExpression", (Expression<Func<InternalFilterReceiptItem>>)(() => SelectedReceipt));
                __builder.AddAttribute(106, "placeholder", Localizer["search_by_fiscal_number"].Value + "...");
                // Once chosen, the item shows its fiscal number followed by the PRRO number in a
                // span. The result list below shows only the fiscal number.
                __builder.AddAttribute(107, "SelectedTemplate", (RenderFragment<InternalFilterReceiptItem>)(context => __builder2 =>
                {
                    __builder2.AddContent(108, context.RegistrarEntry.Head.FiscalNumber);
                    __builder2.AddContent(109, " ");
                    __builder2.OpenElement(110, "span");
                    __builder2.AddContent(111, "PRRO:");
                    __builder2.AddContent(112, (object)context.RegistrarEntry.Head.FiscalrroNumber);
                    __builder2.CloseElement();
                }));
                __builder.AddAttribute(113, "ResultTemplate", (RenderFragment<InternalFilterReceiptItem>)(context => __builder2 =>
                {
                    __builder2.AddContent(114, context.RegistrarEntry.Head.FiscalNumber);
                }));
                __builder.AddAttribute(115, "NotFoundTemplate", (RenderFragment<string>)(context => __builder2 =>
                {
                    // Shown when SearchReceipt returns no items for the text.
                    __builder2.AddContent(116, Localizer["sorry_there_weren't_any_receipts_found"].Value);
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(117, "\r\n            ");
                __builder.OpenElement(118, "div");
                __builder.AddAttribute(119, "class", "table-container__table-block custom-scroll");
                __builder.OpenElement(120, "table");
                __builder.AddAttribute(121, "class", "table table-hover");
                __builder.OpenElement(122, "thead");
                __builder.OpenElement(123, "tr");
                __builder.OpenElement(124, "th");
                __builder.AddContent(125, Localizer["fiscal_number"].Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(126, "\r\n                        ");
                __builder.OpenElement(127, "th");
                __builder.AddContent(128, Localizer["total_sum"].Value);
                // The total column header joins the localized "total_sum" and currency texts with
                // a comma.
                __builder.AddContent(129, ",");
                __builder.AddContent(130, Localizer["UAH"].Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(131, "\r\n                        ");
                __builder.OpenElement(132, "th");
                __builder.AddContent(133, Localizer["date"].Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(134, "\r\n                        ");
                __builder.OpenElement(135, "th");
                __builder.AddContent(136, Localizer["saler"].Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(137, "\r\n                        ");
                __builder.OpenElement(138, "th");
                __builder.AddContent(139, Localizer["document_type"].Value);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(140, "\r\n                    ");
                __builder.OpenElement(141, "tbody");
                // Virtualize renders only the rows near the visible part of the scroll area,
                // taking items from Receipts, which must be a collection with a known count.
                __builder.OpenComponent<Virtualize<InternalFilterReceiptItem>>(142);
                __builder.AddAttribute(143, "Items", (object)Receipts);
                // Each visible item is handed to BuildReceiptRow, which writes the whole table
                // row.
                __builder.AddAttribute(144, "ChildContent", (RenderFragment<InternalFilterReceiptItem>)(receipt => __builder2 => BuildReceiptRow(__builder2, receipt)));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Pagination appears only when there is data, more than one page and no load in
            // progress. For example, PagesCount of 1 hides it.
            if (Receipts != null && PagesCount > 1 && !IsLoading)
            {
                __builder.OpenComponent<Pagination>(196);
                __builder.AddAttribute(197, "Page", (object)Page);
                __builder.AddAttribute(198, "PagesCount", (object)PagesCount);
                // The page number chosen in the pager is passed to ChangePage.
                __builder.AddAttribute(199, "OnClickCallback", EventCallback.Factory.Create<int>(this, ChangePage));
                __builder.CloseComponent();
            }
        }
        __builder.CloseElement();
        // The popups are rendered outside the main container. Each flag is checked on its own, so
        // several popups show at once if several flags are true, and all of them share ClosePopup.
        if (IsNeedToLoadFile)
        {
            __builder.OpenComponent<LoadFile>(200);
            __builder.AddAttribute(201, "ClosePopup", EventCallback.Factory.Create(this, ClosePopup));
            // UserId is explicitly passed as null. The report type, the report and the date range
            // come from the page state.
            __builder.AddAttribute(202, "UserId", (object)(Guid?)null);
            __builder.AddAttribute(203, "ReportType", (object)ReportType);
            __builder.AddAttribute(204, "Report", (object)LoadReport);
            // The dates are read through the BaseFilterReceiptsModel view of ReceiptFilterModel,
            // not from the page's From and To properties.
            __builder.AddAttribute(205, "StartDate", (object)((BaseFilterReceiptsModel)ReceiptFilterModel).From);
            __builder.AddAttribute(206, "EndDate", (object)((BaseFilterReceiptsModel)ReceiptFilterModel).To);
            __builder.CloseComponent();
        }
        if (IsNeedToShowReport)
        {
            __builder.OpenComponent<ShowReport>(207);
            __builder.AddAttribute(208, "ClosePopup", EventCallback.Factory.Create(this, ClosePopup));
            __builder.AddAttribute(209, "UserId", (object)(Guid?)null);
            __builder.AddAttribute(210, "ReportType", (object)ReportType);
            __builder.AddAttribute(211, "Report", (object)LoadReport);
            __builder.AddAttribute(212, "StartDate", (object)((BaseFilterReceiptsModel)ReceiptFilterModel).From);
            __builder.AddAttribute(213, "EndDate", (object)((BaseFilterReceiptsModel)ReceiptFilterModel).To);
            __builder.CloseComponent();
        }
        // Shows progress from ProgressStatus while receipt images are created.
        if (IsNeedToLoadReceipts)
        {
            __builder.OpenComponent<RestoreReceipt>(214);
            __builder.AddAttribute(215, "ClosePopup", EventCallback.Factory.Create(this, ClosePopup));
            __builder.AddAttribute(216, "RestoreStatus", (object)ProgressStatus);
            __builder.AddAttribute(217, "Title", Localizer["creating_jpg_receipts"].Value);
            __builder.CloseComponent();
        }
    }

    /// <summary>
    /// Writes one table row: fiscal number or revoked mark, total, date and time, cashier and
    /// organization, and a document-type label with report buttons for Z reports.
    /// </summary>
    private void BuildReceiptRow(RenderTreeBuilder __builder2, InternalFilterReceiptItem receipt)
    {
        __builder2.OpenElement(145, "tr");
        // The row's CSS class comes from GetDisplayClassByReceipt for this receipt.
        __builder2.AddAttribute(146, "class", GetDisplayClassByReceipt(receipt));
        // Clicking anywhere on the row calls GoToPage with the fiscal number, the PRRO number, the
        // Z-report flag and the revoked flag of this entry.
        __builder2.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(receipt.RegistrarEntry.Head.FiscalNumber, receipt.RegistrarEntry.Head.FiscalrroNumber, receipt.RegistrarEntry.Head.IsZReport, receipt.Revoked)));
        __builder2.OpenElement(148, "td");
        // A revoked receipt shows the localized "revoked" text in place of its fiscal number.
        if (receipt.Revoked)
        {
            __builder2.AddContent(149, Localizer["revoked"].Value);
        }
        else
        {
            __builder2.AddContent(150, receipt.RegistrarEntry.Head.FiscalNumber);
        }
        __builder2.CloseElement();
        __builder2.AddMarkupContent(151, "\r\n                            ");
        __builder2.OpenElement(152, "td");
        // Z reports show "-". Otherwise the entry is cast to ReceiptBase and its total sum is
        // formatted as "0.00", so 12.5 becomes "12.50", and a null entry or Total falls back to
        // "-". Because the argument is already a string, the F2 format does not change it.
        __builder2.AddContent(153, string.Format("{0:F2}", receipt.RegistrarEntry.Head.IsZReport
            ? "-"
            : ((ReceiptBase)receipt.RegistrarEntry)?.Total?.TotalSum.ToString("0.00") ?? "-"));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(154, "\r\n                            ");
        __builder2.OpenElement(155, "td");
        __builder2.OpenElement(156, "span");
        __builder2.AddMarkupContent(157, "<i class=\"icons-calendar mr-2\"></i>");
        // The date is shown day-month-year with dashes, and the time below uses the 24-hour
        // HH:mm:ss format.
        __builder2.AddContent(158, $"{receipt.RegistrarEntry.Head.Date:dd-MM-yyyy}");
        __builder2.CloseElement();
        __builder2.AddMarkupContent(159, "\r\n                                ");
        __builder2.OpenElement(160, "span");
        __builder2.AddMarkupContent(161, "<i class=\"icons-clock ml-4 mr-2\"></i>");
        __builder2.AddContent(162, $"{receipt.RegistrarEntry.Head.Time:HH:mm:ss}");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(163, "\r\n                            ");
        __builder2.OpenElement(164, "td");
        // The seller cell shows the cashier's name, with the organization name in a paragraph
        // under it.
        __builder2.AddContent(165, receipt.RegistrarEntry.Head.CashierName);
        __builder2.AddMarkupContent(166, "\r\n                                ");
        __builder2.OpenElement(167, "p");
        __builder2.AddContent(168, receipt.RegistrarEntry.Head.OrganizationName);
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(169, "\r\n                            ");
        __builder2.OpenElement(170, "td");
        __builder2.AddAttribute(171, "class", "text-center");
        // Z reports get a single label. Every other entry is expected to carry a ReceiptHead,
        // because the cast below would throw for any other head type.
        if (receipt.RegistrarEntry.Head.IsZReport)
        {
            __builder2.AddContent(172, Localizer["z_reports"].Value);
        }
        else
        {
            var head = (ReceiptHead)receipt.RegistrarEntry.Head;
            switch (head.DocumentType)
            {
                case DocumentType.SaleGoods:
                    // Sale documents are labelled by subtype. Subtypes not listed here fall back
                    // to the plain fiscal receipt label.
                    switch (head.DocumentSubType)
                    {
                        case CheckDocumentSubType.CheckGoods:
                            __builder2.AddContent(173, Localizer["fiscall_receipt"].Value);
                            break;
                        case CheckDocumentSubType.ReturnGoods:
                            __builder2.AddContent(174, Localizer["return_receipt"].Value);
                            break;
                        case CheckDocumentSubType.ServiceDeposit:
                            __builder2.AddContent(175, Localizer["service_deposit"].Value);
                            break;
                        case CheckDocumentSubType.ServiceIssue:
                            __builder2.AddContent(176, Localizer["service_issue"].Value);
                            break;
                        case CheckDocumentSubType.CheckStorno:
                            __builder2.AddContent(177, Localizer["check_storno"].Value);
                            break;
                        default:
                            __builder2.AddContent(178, Localizer["fiscall_receipt"].Value);
                            break;
                    }
                    break;
                case DocumentType.CashWithdrawal:
                    __builder2.AddContent(179, Localizer["cash_withdrawal_receipt"].Value);
                    break;
                case DocumentType.OpenShift:
                    __builder2.AddContent(180, Localizer["open_shift_receipt"].Value);
                    break;
                case DocumentType.CloseShift:
                    __builder2.AddContent(181, Localizer["close_shift_receipt"].Value);
                    break;
                case DocumentType.OfflineBegin:
                    __builder2.AddContent(182, Localizer["offline_begin_receipt"].Value);
                    break;
                case DocumentType.OfflineEnd:
                    __builder2.AddContent(183, Localizer["offline_end_receipt"].Value);
                    break;
                // Document types without a case also get the plain fiscal receipt label.
                default:
                    __builder2.AddContent(184, Localizer["fiscall_receipt"].Value);
                    break;
            }
        }
        // Only Z-report rows get the download and zoom buttons, both passing ReportType.ZReport
        // and this row's entry.
        if (receipt.RegistrarEntry.Head.IsZReport)
        {
            __builder2.OpenElement(185, "div");
            __builder2.AddAttribute(186, "class", "table-actions-block actions-block mt-3");
            __builder2.OpenElement(187, "button");
            __builder2.AddAttribute(188, "class", "download__button");
            // DownloadReport receives the Z-report type and the entry of this row, captured per
            // row.
            __builder2.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadReport(ReportType.ZReport, receipt.RegistrarEntry)));
            __builder2.AddMarkupContent(190, "<i class=\"icons-arrow_down\"></i>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(191, "\r\n                                            ");
            __builder2.OpenElement(192, "button");
            __builder2.AddAttribute(193, "class", "zoom__button");
            // ShowReport gets the same arguments as the download button and presents the report
            // instead.
            __builder2.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowReport(ReportType.ZReport, receipt.RegistrarEntry)));
            __builder2.AddMarkupContent(195, "<i class=\"oi oi-zoom-in\"></i>");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        // Closes the document-type cell and then the row opened at the start of this method.
        __builder2.CloseElement();
        __builder2.CloseElement();
    }
}
