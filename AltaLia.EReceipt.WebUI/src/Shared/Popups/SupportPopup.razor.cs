/*
 * Renders the popup for an existing support document: an editor picked from the document head, a
 * checkbox bound to DeleteSignedData, and footer actions. Z report heads go to SupportZReport with
 * ZReport. Other heads are read as ReceiptHead and routed by document type and subtype, and each
 * editor receives Receipt and the Uploaded flag. The change button runs UpdateDocument and appears
 * only while the document is not uploaded. The delete button is always shown and passes the head's
 * two fiscal numbers to Delete.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AltaLia.Prro;
using AltaLia.Prro.Documents;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Dto;
using AltaLia.Prro.Dto.Enums;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;


namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class SupportPopup: SupportPopupBase
    {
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

            // IsZReport picks the branch. In the else branch the head is cast through object to
            // ReceiptHead, which is checked at run time, so a head of another type throws
            // InvalidCastException when rendered.
            if (SupportReceipt.Document.Head.IsZReport)
            {
                __builder.OpenComponent<SupportZReport>(14);
                __builder.AddAttribute(15, "ZReport", ZReport);
                __builder.AddAttribute(16, "IsUploaded", SupportReceipt.Uploaded);
                __builder.CloseComponent();
            }
            else
            {
                var head = (ReceiptHead)(object)SupportReceipt.Document.Head;
                // Only SaleGoods is split further by subtype. A type or subtype not listed renders
                // no editor, leaving just the checkbox and footer in the body.
                switch (head.DocumentType)
                {
                    case DocumentType.SaleGoods:
                        switch (head.DocumentSubType)
                        {
                            case CheckDocumentSubType.CheckGoods:
                                __builder.OpenComponent<SupportReceiptCheckGoods>(17);
                                __builder.AddAttribute(18, "Receipt", Receipt);
                                __builder.AddAttribute(19, "IsUploaded", SupportReceipt.Uploaded);
                                __builder.CloseComponent();
                                break;
                            // Returns reuse the sale editor with IsRefund set.
                            case CheckDocumentSubType.ReturnGoods:
                                __builder.OpenComponent<SupportReceiptCheckGoods>(20);
                                __builder.AddAttribute(21, "Receipt", Receipt);
                                __builder.AddAttribute(22, "IsRefund", true);
                                __builder.AddAttribute(23, "IsUploaded", SupportReceipt.Uploaded);
                                __builder.CloseComponent();
                                break;
                            case CheckDocumentSubType.ServiceDeposit:
                            case CheckDocumentSubType.ServiceIssue:
                                __builder.OpenComponent<SupportCash>(24);
                                __builder.AddAttribute(25, "Receipt", Receipt);
                                __builder.AddAttribute(26, "IsUploaded", SupportReceipt.Uploaded);
                                __builder.CloseComponent();
                                break;
                        }
                        break;
                    // Shift and offline-session documents share the base template.
                    case DocumentType.OpenShift:
                    case DocumentType.CloseShift:
                    case DocumentType.OfflineBegin:
                    case DocumentType.OfflineEnd:
                        __builder.OpenComponent<SupportBaseTemplate>(27);
                        __builder.AddAttribute(28, "Receipt", Receipt);
                        __builder.AddAttribute(29, "IsUploaded", SupportReceipt.Uploaded);
                        __builder.CloseComponent();
                        break;
                }
            }

            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "style", "{padding: 0 20px}");
            __builder.AddMarkupContent(32, "\r\n                    Видалити підписані дані?\r\n                    ");
            __builder.OpenElement(33, "input");
            __builder.AddAttribute(34, "type", "checkbox");
            // This is two-way binding: checked is formatted from DeleteSignedData on each render,
            // and the change binder parses the new value back into it. SetUpdatesAttributeName
            // marks that this event updates checked, so diffing does not overwrite the browser's
            // state.
            __builder.AddAttribute(35, "checked", BindConverter.FormatValue(DeleteSignedData, culture: null));
            __builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, __value => DeleteSignedData = __value, DeleteSignedData, culture: null));
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "custom-popup__footer support");
            // Uploaded documents get no change button. UpdateDocument is wrapped as Func<Task>, so
            // the callback awaits it before the final re-render.
            if (!SupportReceipt.Uploaded)
            {
                __builder.OpenElement(39, "button");
                __builder.AddAttribute(40, "class", "footer__button edit support-button active");
                __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(UpdateDocument)));
                __builder.AddContent(42, Localizer["change"].Value);
                __builder.CloseElement();
            }
            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, "class", "footer__button danger support-button");
            // The lambda reads SupportReceipt.Document.Head when clicked, not when rendered, so
            // Delete gets the fiscal numbers of whatever document is loaded at that moment.
            // Because it is wrapped as Action, nothing is awaited.
            __builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => Delete(SupportReceipt.Document.Head.FiscalNumber, SupportReceipt.Document.Head.FiscalrroNumber))));
            __builder.AddContent(46, Localizer["Видалити"].Value);
            __builder.CloseElement();
            __builder.CloseElement();

            // This closes the body, which holds the checkbox and the footer. The close button
            // below sits directly in the main container.
            __builder.CloseElement();

            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "popup-close-button");
            __builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Close)));
            __builder.AddMarkupContent(50, "<i class=\"icons-cross\"></i>");
            __builder.CloseElement();

            // These close the main container, the overlay and the outer popup, in that order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
