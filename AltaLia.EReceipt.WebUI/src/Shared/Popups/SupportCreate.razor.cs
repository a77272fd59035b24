/*
 * Renders the popup for creating a support document. It shows a document-type dropdown built from
 * DocumentTypeOptions, a user dropdown, and, for Z reports only, a shift dropdown. These are
 * followed by an editor component chosen by ReceiptType and a create button. Each dropdown change
 * goes to an inherited handler (SetReceiptType, UserSelect, ShiftSelect), and the editor shown on
 * each render is picked from ReceiptType. The editor gets SupportReceipt cast to the type it
 * expects, so ReceiptType and SupportReceipt must agree when rendering. The create button runs
 * CreateReceipt and the cross icon runs Close.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.Prro.Documents;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Shift;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class SupportCreate : SupportCreateBase
    {
        /// <summary>
        /// Document types offered in the first dropdown, in display order. Each enum value cast to
        /// int becomes that option's value, so SetReceiptType receives the number as text. Adding
        /// an entry here only adds an option; an editor appears only if the switch in
        /// BuildRenderTree also has a case for that type.
        /// </summary>
        private static readonly (XmlEntityType Type, string Text)[] DocumentTypeOptions =
        {
            (XmlEntityType.ZReport, "Z звіт"),
            (XmlEntityType.Receipt, "Чек продажу"),
            (XmlEntityType.RefundReceipt, "Чек повернення"),
            (XmlEntityType.ServiceDeposit, "Внесення готівки"),
            (XmlEntityType.ServiceIssue, "Винесення готівки"),
            (XmlEntityType.OpenShift, "Відкриття зміни"),
            (XmlEntityType.CloseShift, "Закриття зміни"),
            (XmlEntityType.OfflineBegin, "Початок офлайн сесії"),
            (XmlEntityType.OfflineEnd, "Завершення офлайн сесії")
        };

        /// <summary>
        /// Nesting is custom-popup &gt; overlay &gt; main container, and the main container holds
        /// the header, the body (dropdowns, editor, footer) and the close button. Sequence numbers
        /// stay fixed per position so Blazor's diff can match frames across renders, and every loop
        /// iteration reuses the same numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "custom-popup");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "custom-popup__overlay");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "custom-popup__main-container support");

            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "custom-popup__header");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "popup-title");
            __builder.OpenElement(10, "h2");
            __builder.AddContent(11, Localizer[Title].Value);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "custom-popup__body custom-scroll");

            __builder.OpenElement(14, "select");
            __builder.AddAttribute(15, "class", "form-control");
            __builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetReceiptType));
            // This placeholder option has no value attribute, so choosing it makes the browser
            // send the option's own text to SetReceiptType rather than a number.
            __builder.OpenElement(17, "option");
            __builder.AddMarkupContent(18, "Виберіть тип документу");
            __builder.CloseElement();
            foreach (var option in DocumentTypeOptions)
            {
                __builder.OpenElement(19, "option");
                __builder.AddAttribute(20, "value", (int)option.Type);
                __builder.AddMarkupContent(21, option.Text);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "<label></label>");

            // The user dropdown appears only once Users is non-null, and each option's value is
            // the user's Id. The empty label after it is rendered either way.
            if (Users != null)
            {
                __builder.OpenElement(23, "select");
                __builder.AddAttribute(24, "class", "form-control");
                __builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, UserSelect));
                __builder.OpenElement(26, "option");
                __builder.AddMarkupContent(27, "Вибрати користувача");
                __builder.CloseElement();
                foreach (UserViewModel user in Users)
                {
                    __builder.OpenElement(28, "option");
                    __builder.AddAttribute(29, "value", user.Id);
                    __builder.AddContent(30, user.UserName);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(31, "<label></label>");

            // Any ReceiptType not listed here renders no editor. Each branch casts SupportReceipt
            // through object, which is checked only at run time. A non-null SupportReceipt of
            // another type (not ZReportContent for Z reports, not ReceiptBase otherwise) makes
            // rendering throw InvalidCastException.
            switch (ReceiptType)
            {
                case XmlEntityType.ZReport:
                    // The shift dropdown is shown only once Shifts is non-null, while the Z report
                    // editor below renders even when Shifts is null.
                    if (Shifts != null)
                    {
                        __builder.OpenElement(32, "select");
                        __builder.AddAttribute(33, "class", "form-control");
                        __builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ShiftSelect));
                        __builder.OpenElement(35, "option");
                        __builder.AddMarkupContent(36, "Вибрати Shift Id");
                        __builder.CloseElement();
                        foreach (ShiftEntity shift in Shifts)
                        {
                            // Each option's value is the shift Id and its text reads as Id
                            // (OpenedAt - ClosedAt). If ClosedAt is null it adds no text, leaving
                            // something like "12 (opened - )".
                            __builder.OpenElement(37, "option");
                            __builder.AddAttribute(38, "value", shift.Id);
                            __builder.AddContent(39, shift.Id);
                            __builder.AddContent(40, " (");
                            __builder.AddContent(41, shift.OpenedAt);
                            __builder.AddContent(42, " - ");
                            __builder.AddContent(43, shift.ClosedAt);
                            __builder.AddContent(44, ")");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.OpenComponent<SupportZReport>(45);
                    __builder.AddAttribute(46, "ZReport", (ZReportContent)(object)SupportReceipt);
                    __builder.AddAttribute(47, "IsCreate", true);
                    __builder.CloseComponent();
                    break;
                case XmlEntityType.Receipt:
                    __builder.OpenComponent<SupportReceiptCheckGoods>(48);
                    __builder.AddAttribute(49, "Receipt", (ReceiptBase)(object)SupportReceipt);
                    __builder.AddAttribute(50, "IsCreate", true);
                    __builder.CloseComponent();
                    break;
                // Refunds reuse the sale editor with IsRefund set.
                case XmlEntityType.RefundReceipt:
                    __builder.OpenComponent<SupportReceiptCheckGoods>(51);
                    __builder.AddAttribute(52, "Receipt", (ReceiptBase)(object)SupportReceipt);
                    __builder.AddAttribute(53, "IsCreate", true);
                    __builder.AddAttribute(54, "IsRefund", true);
                    __builder.CloseComponent();
                    break;
                // Cash deposit and cash issue share one editor.
                case XmlEntityType.ServiceDeposit:
                case XmlEntityType.ServiceIssue:
                    __builder.OpenComponent<SupportCash>(55);
                    __builder.AddAttribute(56, "Receipt", (ReceiptBase)(object)SupportReceipt);
                    __builder.AddAttribute(57, "IsCreate", true);
                    __builder.CloseComponent();
                    break;
                // Shift and offline-session documents share the base template.
                case XmlEntityType.OpenShift:
                case XmlEntityType.CloseShift:
                case XmlEntityType.OfflineBegin:
                case XmlEntityType.OfflineEnd:
                    __builder.OpenComponent<SupportBaseTemplate>(58);
                    __builder.AddAttribute(59, "Receipt", (ReceiptBase)(object)SupportReceipt);
                    __builder.AddAttribute(60, "IsCreate", true);
                    __builder.CloseComponent();
                    break;
            }

            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "custom-popup__footer support");
            __builder.OpenElement(63, "button");
            // CreateReceipt is wrapped as Func<Task>, so the callback awaits it and re-renders the
            // component when it completes.
            __builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CreateReceipt)));
            __builder.AddAttribute(65, "class", "footer__button edit support-button active");
            __builder.AddContent(66, Localizer["Створити"].Value);
            __builder.CloseElement();
            __builder.CloseElement();

            // This closes the body. The footer above sits inside the body, while the close button
            // below sits directly in the main container.
            __builder.CloseElement();

            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "popup-close-button");
            __builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Close)));
            __builder.AddMarkupContent(70, "<i class=\"icons-cross\"></i>");
            __builder.CloseElement();

            // These close the main container, the overlay and the outer popup, in that order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
