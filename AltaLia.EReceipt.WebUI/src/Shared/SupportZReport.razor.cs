/*
 * Builds a Z report edit form in code rather than markup by writing the Blazor render tree
 * directly. BuildRenderTree wraps BuildFormContent in an EditForm bound to ZReport.
 * BuildFormContent shows a full editor when IsCreate is false, and otherwise only Date and Time.
 * Every editable value passes through AddField, which binds an input to a setter lambda that
 * writes the edited value straight back into the ZReport object graph. Pay form and tax rows reuse
 * AddField, and IsUploaded hides every add and delete control, so an uploaded report's lists can
 * only be edited, not resized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AltaLia.Prro.Documents.Models.ZReport;
using System;
using System.Globalization;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class SupportZReport : SupportZReportBase
    {
        /// <summary>
        /// ZReport is passed as the EditForm Model, so the form builds its EditContext from that
        /// object; the same instance that the setters below mutate.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "class", "popup-form");
            builder.AddAttribute(2, "Model", (object)ZReport);
            // The child fragment ignores the supplied EditContext and returns BuildFormContent as
            // a RenderFragment, so the whole form body is regenerated on every render of this
            // component.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // ZReport and ZReport.Head are dereferenced directly in both branches, so both must be
            // non-null before the first render, while Refunds, Sales and Body may be null.
            if (!IsCreate)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "primary-container");
                AddField(builder, 2, "Date", ZReport.Head.Date, value => ZReport.Head.Date = value);
                AddField(builder, 3, "Time", ZReport.Head.Time, value => ZReport.Head.Time = value);
                AddField(builder, 4, "OrderNumber", ZReport.Head.OrderNumber, value => ZReport.Head.OrderNumber = value);
                // FiscalNumber is shown but rendered disabled, so the browser sends no change for
                // it and its setter is not reached from this input.
                AddField(builder, 5, "FiscallNumber", ZReport.Head.FiscalNumber, value => ZReport.Head.FiscalNumber = value, disabled: true);
                AddField(builder, 6, "OrganizationName", ZReport.Head.OrganizationName, value => ZReport.Head.OrganizationName = value);
                AddField(builder, 7, "PointName", ZReport.Head.PointName, value => ZReport.Head.PointName = value);
                AddField(builder, 8, "PointAddress", ZReport.Head.PointAddress, value => ZReport.Head.PointAddress = value);
                builder.CloseElement();

                // Refunds uses sequence numbers 9 to 23 and Sales uses 24 to 38, so both sections
                // keep stable, distinct positions in the diff whether or not the other section is
                // present.
                if (ZReport?.Refunds != null)
                {
                    builder.OpenElement(9, "div");
                    builder.AddAttribute(10, "class", "primary-container");
                    builder.AddMarkupContent(11, "<div class=\"support-title first\">Refunds</div>");
                    AddField(builder, 12, "NoRoundSum: ", ZReport.Refunds.NoRoundSum, value => ZReport.Refunds.NoRoundSum = value);
                    AddField(builder, 13, "OrdersCount: ", ZReport.Refunds.OrdersCount, value => ZReport.Refunds.OrdersCount = value);
                    AddField(builder, 14, "PawnshopSumIssued: ", ZReport.Refunds.PawnshopSumIssued, value => ZReport.Refunds.PawnshopSumIssued = value);
                    AddField(builder, 15, "PawnshopSumReceived: ", ZReport.Refunds.PawnshopSumReceived, value => ZReport.Refunds.PawnshopSumReceived = value);
                    builder.AddMarkupContent(16, "<div class=\"support-subtitle\">PayForms</div>");
                    if (!IsUploaded)
                    {
                        AddActionRow(builder, 17, "main-container__row support", "Додати типи оплати по поверненню", "icons-plus", () => AddRefundsPayForm());
                    }
                    // Every pay form row reuses sequence 18, so the diff matches rows by position;
                    // deleting the first item makes the old second row's frames update in place
                    // rather than being matched by identity.
                    foreach (var payForm in ZReport.Refunds.PayForms)
                    {
                        // The foreach variable is fresh per iteration in C#, so each delete lambda
                        // captures its own payForm, and removal only happens later on click, not
                        // during this enumeration.
                        AddPayFormRow(builder, 18, payForm, () => DeleteRefundsPayForm(payForm));
                    }
                    AddField(builder, 19, "RoundSum: ", ZReport.Refunds.RoundSum, value => ZReport.Refunds.RoundSum = value);
                    AddField(builder, 20, "Sum: ", ZReport.Refunds.Sum, value => ZReport.Refunds.Sum = value);
                    builder.AddMarkupContent(21, "<div class=\"support-subtitle\">Taxes</div>");
                    if (!IsUploaded)
                    {
                        AddActionRow(builder, 22, "main-container__row support", "Додати податки по поверненню", "icons-plus", () => AddRefundsTaxes());
                    }
                    foreach (var tax in ZReport.Refunds.Taxes)
                    {
                        AddTaxRow(builder, 23, tax, () => DeleteRefundsTaxes(tax));
                    }
                    builder.CloseElement();
                }

                if (ZReport?.Sales != null)
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "primary-container");
                    builder.AddMarkupContent(26, "<div class=\"support-title\">Sales</div>");
                    AddField(builder, 27, "NoRoundSum: ", ZReport.Sales.NoRoundSum, value => ZReport.Sales.NoRoundSum = value);
                    AddField(builder, 28, "OrdersCount: ", ZReport.Sales.OrdersCount, value => ZReport.Sales.OrdersCount = value);
                    AddField(builder, 29, "PawnshopSumIssued: ", ZReport.Sales.PawnshopSumIssued, value => ZReport.Sales.PawnshopSumIssued = value);
                    AddField(builder, 30, "PawnshopSumReceived: ", ZReport.Sales.PawnshopSumReceived, value => ZReport.Sales.PawnshopSumReceived = value);
                    builder.AddMarkupContent(31, "<div class=\"support-subtitle\">PayForms</div>");
                    if (!IsUploaded)
                    {
                        AddActionRow(builder, 32, "main-container__row support", "Додати типи оплати", "icons-plus", () => AddSalesPayForm());
                    }
                    foreach (var payForm in ZReport.Sales.PayForms)
                    {
                        AddPayFormRow(builder, 33, payForm, () => DeleteSalesPayForm(payForm));
                    }
                    AddField(builder, 34, "RoundSum: ", ZReport.Sales.RoundSum, value => ZReport.Sales.RoundSum = value);
                    AddField(builder, 35, "Sum: ", ZReport.Sales.Sum, value => ZReport.Sales.Sum = value);
                    builder.AddMarkupContent(36, "<div class=\"support-subtitle\">Taxes</div>");
                    if (!IsUploaded)
                    {
                        AddActionRow(builder, 37, "main-container__row support", "Додати податки", "icons-plus", () => AddSalesTaxes());
                    }
                    foreach (var tax in ZReport.Sales.Taxes)
                    {
                        AddTaxRow(builder, 38, tax, () => DeleteSalesTaxes(tax));
                    }
                    builder.CloseElement();
                }

                // This container is emitted even when Body is null, leaving an empty div so the
                // surrounding layout stays the same.
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "primary-container");
                if (ZReport.Body != null)
                {
                    AddField(builder, 41, "ServiceInput: ", ZReport.Body.ServiceInput, value => ZReport.Body.ServiceInput = value);
                    AddField(builder, 42, "ServiceOutput: ", ZReport.Body.ServiceOutput, value => ZReport.Body.ServiceOutput = value);
                }
                builder.CloseElement();
            }
            else
            {
                // Create mode exposes only Date and Time; the other Head fields and all sections
                // are neither rendered nor bound here.
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "primary-container");
                AddField(builder, 45, "Date", ZReport.Head.Date, value => ZReport.Head.Date = value);
                AddField(builder, 46, "Time", ZReport.Head.Time, value => ZReport.Head.Time = value);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Renders a label and an input with two-way binding for any T that BindConverter can
        /// format and parse. OpenRegion gives the field its own numbering space, so the inner
        /// sequence numbers 0 to 5 never clash with the caller's and one helper can be called many
        /// times.
        /// </summary>
        private void AddField<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setter, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            // The label is interpolated into raw markup, not encoded text, so any markup
            // characters in it are emitted as HTML.
            builder.AddMarkupContent(0, $"<label>{label}</label>");
            builder.OpenElement(1, "input");
            if (disabled)
            {
                // The attribute is added with no value, which renders as the boolean HTML
                // attribute; when disabled is false it is simply omitted, leaving sequence 2
                // unused.
                builder.AddAttribute(2, "disabled");
            }
            builder.AddAttribute(3, "class", "form-control");
            // A null culture is passed to both formatting and binding, so display and parsing
            // follow the same culture rule and a value shown, for example a decimal sum,
            // round-trips consistently.
            builder.AddAttribute(4, "value", BindConverter.FormatValue(value, (CultureInfo)null));
            // On change, the binder converts the input's string to T and calls setter with it; the
            // current value is supplied as the binder's existing value.
            builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, (CultureInfo)null));
            // Marks value as the attribute the onchange handler updates, so the renderer keeps the
            // DOM input and its tracked value in sync after user edits.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a row with optional text and a clickable icon. A null text is used for trash
        /// rows, which then show only the icon.
        /// </summary>
        private void AddActionRow(RenderTreeBuilder builder, int sequence, string rowClass, string text, string iconClass, Action action)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", rowClass);
            if (text != null)
            {
                builder.AddMarkupContent(2, text);
            }
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "title-block__actions btn_tooltip");
            // EventCallback with this as receiver runs action and then lets the component
            // re-render, so lists changed by the Add and Delete handlers show up without an
            // explicit refresh.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
            builder.AddMarkupContent(6, $"<i class=\"{iconClass}\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each setter writes into the payForm instance held in the list, so edits land in ZReport
        /// without copying; the delete control appears only while the report is not uploaded.
        /// </summary>
        private void AddPayFormRow(RenderTreeBuilder builder, int sequence, ZReportPayForm payForm, Action onDelete)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "secondary-container");
            AddField(builder, 2, "Payform code: ", payForm.Code, value => payForm.Code = value);
            AddField(builder, 3, "Payform name: ", payForm.Name, value => payForm.Name = value);
            AddField(builder, 4, "Payform sum: ", payForm.Sum, value => payForm.Sum = value);
            if (!IsUploaded)
            {
                AddActionRow(builder, 5, "main-container__row support r", null, "icons-trash", onDelete);
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same layout as AddPayFormRow, with eight bound tax fields at sequences 2 to 9 and the
        /// optional delete row at 10, all within this row's own region.
        /// </summary>
        private void AddTaxRow(RenderTreeBuilder builder, int sequence, ZReportTax tax, Action onDelete)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "secondary-container");
            AddField(builder, 2, "Tax letter: ", tax.Letter, value => tax.Letter = value);
            AddField(builder, 3, "Tax name: ", tax.Name, value => tax.Name = value);
            AddField(builder, 4, "Tax percent: ", tax.Percent, value => tax.Percent = value);
            AddField(builder, 5, "Tax source sum: ", tax.SourceSum, value => tax.SourceSum = value);
            AddField(builder, 6, "Tax sum: ", tax.Sum, value => tax.Sum = value);
            AddField(builder, 7, "Tax turnover: ", tax.Turnover, value => tax.Turnover = value);
            AddField(builder, 8, "Tax turnover discount: ", tax.TurnoverDiscount, value => tax.TurnoverDiscount = value);
            AddField(builder, 9, "Tax type: ", tax.Type, value => tax.Type = value);
            if (!IsUploaded)
            {
                AddActionRow(builder, 10, "main-container__row support r", null, "icons-trash", onDelete);
            }
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
