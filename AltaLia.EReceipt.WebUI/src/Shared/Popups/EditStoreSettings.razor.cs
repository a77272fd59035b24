/*
 * Renders the store-settings edit popup by building its render tree in code, not in markup.
 * BuildRenderTree emits the overlay, the header, an EditForm bound to StoreSettings whose body
 * comes from BuildFormContent, and a footer with the error text, a confirm button and a close
 * button. BuildFormContent lays out the fields and calls AddTextField and AddAlignedTextArea; each
 * helper wraps its output in a region so repeated calls can reuse the same inner sequence numbers.
 * Data and handlers such as StoreSettings, PaperWidth, IsLoading, ErrorMessage and
 * HandleUpdateStoreSettings are inherited members; this class reads them and routes input
 * callbacks back to them.
 */
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels;
using AltaLia.Prro.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using static System.Net.Mime.MediaTypeNames;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class EditStoreSettings : EditStoreSettingsBase
    {
        /// <summary>
        /// Shared CSS class for every field group; the paper-width select and the textarea block
        /// append extra classes to it.
        /// </summary>
        private const string InputGroupClass = "form-group store-settings-edit__input-group";

        /// <summary>
        /// Sequence numbers are fixed literals tied to source position so the diff can match
        /// elements across renders. The IsLoading branches use different numbers (28 versus 29–30),
        /// so switching between spinner and label replaces that content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "custom-popup");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "custom-popup__overlay");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "custom-popup__main-container wide-popup-container");
            // The empty click handler together with stop-propagation keeps clicks inside the
            // dialog from bubbling up to the overlay and the outer popup element.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
            builder.AddEventStopPropagationAttribute(7, "onclick", true);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "custom-popup__header");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "popup-title");
            builder.OpenElement(12, "h2");
            builder.AddContent(13, Localizer["edit_store_settings"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "custom-popup__body custom-scroll");
            builder.OpenComponent<EditForm>(16);
            builder.AddAttribute(17, "class", "popup-form");
            builder.AddAttribute(18, "Model", (object)StoreSettings);
            // The lambda ignores the EditContext and returns the BuildFormContent method group as
            // the fragment, so the form body is rebuilt each time EditForm renders its child
            // content.
            builder.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "custom-popup__footer");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "store-settings-edit__error-message error-message");
            // When ErrorMessage is null or empty, this div renders with no text.
            builder.AddContent(24, ErrorMessage);
            builder.CloseElement();
            builder.OpenElement(25, "div");
            // ConfirmationStyleClass is appended to the button classes, and ConfirmationAnswer is
            // used as a localizer key for the button label below.
            builder.AddAttribute(26, "class", "footer__button " + ConfirmationStyleClass);
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUpdateStoreSettings));
            // While IsLoading is true, a spinner replaces the label; the click handler stays
            // attached in both cases.
            if (IsLoading)
            {
                builder.AddMarkupContent(28, "<div class=\"icons-spinner\"></div>");
            }
            else
            {
                builder.OpenElement(29, "div");
                builder.AddContent(30, Localizer[ConfirmationAnswer].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "popup-close-button");
            // ClosePopup is invoked without awaiting, so its returned task is discarded inside
            // this synchronous lambda.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ClosePopup.InvokeAsync(); }));
            builder.AddMarkupContent(34, "<i class=\"icons-cross\"></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Sequence numbers restart at 0 because this runs as a separate RenderFragment.
        /// DataAnnotationsValidator comes first so the model's annotations drive validation, and
        /// ValidationSummary at the end lists the resulting messages.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            // The arguments are label key, input id, optional label "for", optional input type,
            // current value, setter, and the field expression used for validation.
            AddTextField(builder, 1, "store_name", "email-host", null, null,
                StoreSettings.StoreName, value => StoreSettings.StoreName = value, () => StoreSettings.StoreName);
            AddTextField(builder, 2, "email_host", "email-host", null, null,
                StoreSettings.SmtpHost, value => StoreSettings.SmtpHost = value, () => StoreSettings.SmtpHost);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", InputGroupClass);
            builder.OpenElement(5, "label");
            builder.AddContent(6, Localizer["email_port"].Value);
            builder.AddContent(7, ":");
            builder.CloseElement();
            // A nullable int lets an empty box bind as null instead of producing a parse error.
            builder.OpenComponent<InputNumber<int?>>(8);
            builder.AddAttribute(9, "id", "email-port");
            builder.AddAttribute(10, "class", "form-control");
            builder.AddAttribute(11, "Value", StoreSettings.SmtpPort);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => StoreSettings.SmtpPort = value));
            // The expression identifies StoreSettings.SmtpPort to the EditContext, so validation
            // messages attach to this field.
            builder.AddAttribute(13, "ValueExpression", (Expression<Func<int?>>)(() => StoreSettings.SmtpPort));
            builder.CloseComponent();
            builder.CloseElement();

            AddTextField(builder, 14, "email_username", "email_username", null, null,
                StoreSettings.SmtpLogin, value => StoreSettings.SmtpLogin = value, () => StoreSettings.SmtpLogin);
            // Passing "password" as the input type masks what the user types.
            AddTextField(builder, 15, "email_password", "confirm-password", "password", "password",
                StoreSettings.SmtpPassword, value => StoreSettings.SmtpPassword = value, () => StoreSettings.SmtpPassword);

            builder.AddMarkupContent(16, "<hr>");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", InputGroupClass + " size-controls user-select-form");
            builder.OpenElement(19, "label");
            builder.AddAttribute(20, "for", "width-resize");
            builder.AddMarkupContent(21, "<i class=\"oi oi-resize-width\"></i> ");
            builder.AddContent(22, Localizer["select_paper_width"].Value);
            builder.AddContent(23, ":");
            builder.CloseElement();
            builder.OpenElement(24, "select");
            builder.AddAttribute(25, "class", "form-control select-item mr-2");
            // The browser sends the chosen option's value string to OnPaperWidthChange; the select
            // itself holds no binding.
            builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaperWidthChange));
            // One option is added per PaperWidth member, in declaration order. Its text is
            // localized by the member name, and the option equal to the current PaperWidth is
            // marked selected.
            foreach (PaperWidth width in Enum.GetValues(typeof(PaperWidth)).OfType<PaperWidth>().ToArray())
            {
                builder.OpenElement(27, "option");
                builder.AddAttribute(28, "value", (object)width);
                if (PaperWidth == width)
                {
                    builder.AddAttribute(29, "selected", true);
                }
                builder.AddContent(30, Localizer[Enum.GetName(typeof(PaperWidth), width)].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", InputGroupClass + " receipt-options-textareas");
            // The textarea styling uses the align stored in StoreSettings. The active button is
            // chosen by HeaderAlign or FooterAlign, and a click passes the clicked value to
            // ApplyHeaderAlign or ApplyFooterAlign.
            AddAlignedTextArea(builder, 33, "receipt_header_lines", "header", StoreSettings.HeaderAlign, HeaderAlign,
                StoreSettings.HeaderLines, value => StoreSettings.HeaderLines = value, align => ApplyHeaderAlign(align));
            AddAlignedTextArea(builder, 34, "receipt_footer_lines", "footer", StoreSettings.FooterAlign, FooterAlign,
                StoreSettings.FooterLines, value => StoreSettings.FooterLines = value, align => ApplyFooterAlign(align));
            builder.CloseElement();

            builder.AddMarkupContent(35, "<hr>");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", InputGroupClass + " checkbox-block");
            builder.OpenElement(38, "label");
            builder.AddAttribute(39, "class", "checkbox-label");
            builder.AddAttribute(40, "for", "tax-checkbox");
            builder.AddContent(41, Localizer["change_tax_groups"].Value);
            builder.AddContent(42, ":");
            builder.CloseElement();
            builder.OpenComponent<InputCheckbox>(43);
            builder.AddAttribute(44, "Value", IsNeedToChangeTaxGroups);
            builder.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => IsNeedToChangeTaxGroups = value));
            builder.AddAttribute(46, "ValueExpression", (Expression<Func<bool>>)(() => IsNeedToChangeTaxGroups));
            builder.CloseComponent();
            builder.CloseElement();

            // The TaxGroup editor exists only while the checkbox is ticked; unticking removes it
            // from the tree. It receives DefaultTaxSymbols and reports problems through
            // IncorrectTaxGroupError.
            if (IsNeedToChangeTaxGroups)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "store-settings-edit__taxes-info");
                builder.OpenComponent<TaxGroup>(49);
                builder.AddAttribute(50, "TaxSymbols", (object)StoreSettings.DefaultTaxSymbols);
                builder.AddAttribute(51, "ErrorMessage", EventCallback.Factory.Create(this, IncorrectTaxGroupError));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<ValidationSummary>(52);
            builder.CloseComponent();
        }

        /// <summary>
        /// OpenRegion(sequence) gives the inner numbers 0–12 their own scope, which is why several
        /// calls can share them. A null labelFor or inputType leaves that attribute off entirely.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string labelKey, string inputId, string labelFor,
            string inputType, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", InputGroupClass);
            builder.OpenElement(2, "label");
            if (labelFor != null)
            {
                builder.AddAttribute(3, "for", labelFor);
            }
            builder.AddContent(4, Localizer[labelKey].Value);
            builder.AddContent(5, ":");
            builder.CloseElement();
            builder.OpenComponent<InputText>(6);
            builder.AddAttribute(7, "id", inputId);
            builder.AddAttribute(8, "class", "form-control");
            if (inputType != null)
            {
                builder.AddAttribute(9, "type", inputType);
            }
            builder.AddAttribute(10, "Value", value);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(12, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses the same region scheme as AddTextField. position is placed into the textarea's CSS
        /// class, and applyAlign receives the Align value of the clicked button.
        /// </summary>
        private void AddAlignedTextArea(RenderTreeBuilder builder, int sequence, string labelKey, string position,
            Align textAlign, Align selectedAlign, string value, Action<string> setValue, Action<Align> applyAlign)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "textarea-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", "headerlines");
            builder.AddContent(4, Localizer[labelKey].Value);
            builder.AddContent(5, ":");
            builder.CloseElement();

            builder.OpenElement(6, "textarea");
            builder.AddAttribute(7, "rows", "5");
            // The class joins three parts: the lower-cased PaperWidth member name, the position,
            // and the lower-cased align name. For example, position "header" with an Align member
            // named Left produces "<width> header left".
            builder.AddAttribute(8, "class", Enum.GetName(typeof(PaperWidth), PaperWidth).ToLower() + " " + position + " "
                + Enum.GetName(typeof(Align), textAlign).ToLower());
            // This is two-way binding done by hand. BindConverter formats the current value, and
            // the oninput binder calls setValue on every keystroke, not only on blur.
            builder.AddAttribute(9, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this, setValue, value));
            // Tells the renderer that the browser updates "value" itself, so re-renders do not
            // overwrite text the user is typing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "actions-block");
            // No alignment buttons render when AlignValues is null or empty. Otherwise one icon
            // button is rendered per value, and the one equal to selectedAlign gets the "active"
            // class.
            if (AlignValues != null && AlignValues.Any())
            {
                foreach (Align align in AlignValues)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", align == selectedAlign ? "active" : "");
                    // Each foreach iteration has its own align variable, so every button's lambda
                    // applies the value it was rendered for.
                    builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => applyAlign(align)));
                    builder.OpenElement(16, "i");
                    builder.AddAttribute(17, "class", "oi oi-align-" + Enum.GetName(typeof(Align), align).ToLower());
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
