/*
 * Renders a popup form for viewing and editing every part of the inherited Receipt: header,
 * product lines with their excise labels, payments with their payment details, an optional Ptks
 * block, taxes and totals. BuildRenderTree wraps everything in an EditForm and walks Receipt
 * section by section, emitting one text input per property. Each input shows its value through
 * BindConverter.FormatValue and writes the converted value back on change, straight into the
 * Receipt objects. The inherited flags decide what appears: IsUploaded hides the add and delete
 * buttons, and IsRefund adds a refund-number field.
 */
#pragma warning disable 1591

using Microsoft.AspNetCore.Components;

namespace AltaLia.EReceipt.WebUI.Shared
{
    /// <summary>
    /// A form component built on SupportReceiptBase. The data it edits (Receipt), the flags it
    /// reads (IsRefund, IsUploaded) and the add and delete actions its buttons call all come from
    /// that base class. This class supplies only the markup and the bindings. State therefore lives
    /// on the base, and a button changes the form only by changing Receipt's collections before the
    /// next render.
    /// </summary>
    public class SupportReceiptCheckGoods : SupportReceiptBase
    {
        /// <summary>
        /// The framework calls this on every render to describe the whole tree. It creates no data
        /// and changes none. The renderer compares the new description with the previous one and
        /// sends only the differences to the browser, so rebuilding every frame each time is
        /// expected. Almost all the work is inside the EditForm's ChildContent lambda, which runs
        /// when EditForm renders its content, not while this method itself executes.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Opens the EditForm component. The integer passed with each frame is a sequence
            // number that the diff uses to match frames between renders. Each one must stay a
            // fixed literal that increases in source order. A frame added later needs its own
            // unused number, never one computed at run time or copied from another frame, or
            // unrelated frames get matched and patched.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.EditForm>(0);
            // Attributes of a component or element must be added right after it is opened and
            // before any child frames, which is why class, Model and ChildContent all come here
            // before CloseComponent. EditForm accepts attributes it does not declare as
            // parameters, so class reaches its form element.
            __builder.AddAttribute(1, "class", "popup-form");
            // Receipt is passed as the form model. TypeCheck<object> only forces a compile-time
            // conversion to object and hands the value on unchanged, so EditForm receives the same
            // Receipt instance that the inputs below bind to.
            __builder.AddAttribute(2, "Model", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(Receipt));
            // ChildContent is a fragment that takes the form's EditContext, here named
            // updateReceipt, and writes into a second builder, __builder2. Numbering goes on from
            // 4 rather than starting again, so every sequence number in the method stays distinct.
            // The fields below are plain input elements bound directly to Receipt's properties,
            // not the form's Input components.
            __builder.AddAttribute(3, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((updateReceipt) => (__builder2) => {
                // Header section. The same layout classes recur in every section:
                // primary-container wraps a whole section, secondary-container wraps each item of
                // a list, and tertiary-container wraps each nested item inside one of those.
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "primary-container");
                // Each label and the whitespace after it are static markup emitted as a single
                // frame, which the diff passes over when unchanged. The line break and spaces also
                // become a text node between inline elements, and that node is the visible gap
                // between a label and its input, so removing it changes the spacing on screen.
                __builder2.AddMarkupContent(6, "<label>OrderNumber</label>\r\n    ");
                __builder2.OpenElement(7, "input");
                __builder2.AddAttribute(8, "class", "form-control");
                // FormatValue turns the property into the text placed in the value attribute. The
                // overload is chosen from the property's static type: strings pass through as they
                // are, while numbers and dates are formatted with the current culture, because no
                // culture argument is given.
                __builder2.AddAttribute(9, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Head.OrderNumber));
                // Two-way binding. The browser fires change when a field loses focus or Enter is
                // pressed after an edit, not on each keystroke. The binder then converts the
                // submitted text to the property's type and runs the setter lambda. The third
                // argument gives the current value and fixes the type the binder converts to.
                // Because the receiver is this component, it re-renders after the assignment.
                __builder2.AddAttribute(10, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Head.OrderNumber = __value, Receipt.Head.OrderNumber));
                // Marks the onchange handler just above as the one that updates value, so the
                // renderer copies the browser's new text into its own record of the attribute.
                // Without that, the stored old text could make a later render think nothing
                // changed and leave the input out of step with the model.
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(11, "\r\n    ");
                __builder2.AddMarkupContent(12, "<label>FiscallNumber</label>\r\n    ");
                __builder2.OpenElement(13, "input");
                // The fiscal number is displayed but cannot be typed into. A disabled input
                // accepts no input and fires no change event, so the binder attached to it has
                // nothing to react to. The value shown changes only when Receipt.Head.FiscalNumber
                // is set somewhere else before a render.
                __builder2.AddAttribute(14, "disabled");
                __builder2.AddAttribute(15, "class", "form-control");
                __builder2.AddAttribute(16, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Head.FiscalNumber));
                __builder2.AddAttribute(17, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Head.FiscalNumber = __value, Receipt.Head.FiscalNumber));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(18, "\r\n    ");
                __builder2.AddMarkupContent(19, "<label>Date</label>\r\n    ");
                __builder2.OpenElement(20, "input");
                __builder2.AddAttribute(21, "class", "form-control");
                // Date and Time use the same plain binding as the text fields. With no type
                // attribute the browser treats the input as text, so the user types the value by
                // hand. The binder converts it to whatever type the Date and Time properties are
                // declared with.
                __builder2.AddAttribute(22, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Head.Date));
                __builder2.AddAttribute(23, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Head.Date = __value, Receipt.Head.Date));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(24, "\r\n    ");
                __builder2.AddMarkupContent(25, "<label>Time</label>\r\n    ");
                __builder2.OpenElement(26, "input");
                __builder2.AddAttribute(27, "class", "form-control");
                __builder2.AddAttribute(28, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Head.Time));
                __builder2.AddAttribute(29, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Head.Time = __value, Receipt.Head.Time));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(30, "\r\n    ");
                __builder2.AddMarkupContent(31, "<label>OrganizationName</label>\r\n    ");
                __builder2.OpenElement(32, "input");
                __builder2.AddAttribute(33, "class", "form-control");
                __builder2.AddAttribute(34, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Head.OrganizationName));
                __builder2.AddAttribute(35, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Head.OrganizationName = __value, Receipt.Head.OrganizationName));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(36, "\r\n    ");
                __builder2.AddMarkupContent(37, "<label>PointName</label>\r\n    ");
                __builder2.OpenElement(38, "input");
                __builder2.AddAttribute(39, "class", "form-control");
                __builder2.AddAttribute(40, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Head.PointName));
                __builder2.AddAttribute(41, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Head.PointName = __value, Receipt.Head.PointName));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(42, "\r\n    ");
                __builder2.AddMarkupContent(43, "<label>PointAddress</label>\r\n    ");
                __builder2.OpenElement(44, "input");
                __builder2.AddAttribute(45, "class", "form-control");
                __builder2.AddAttribute(46, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Head.PointAddress));
                __builder2.AddAttribute(47, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Head.PointAddress = __value, Receipt.Head.PointAddress));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                // The refund number field is rendered only while IsRefund is true. When the flag
                // is false, the property is neither shown nor bound, but whatever value the header
                // already holds is left as it is.
                if (IsRefund)
                {
                    __builder2.AddMarkupContent(48, "<label>Refund fiscal number</label>\r\n        ");
                    __builder2.OpenElement(49, "input");
                    __builder2.AddAttribute(50, "class", "form-control");
                    // Head is cast through object to ReceiptHead to reach RefundNumber. In refund
                    // mode the header must therefore be a ReceiptHead at run time, or the cast
                    // throws InvalidCastException and the render fails. The same cast is repeated
                    // in the getter, in the setter lambda and in the current-value argument of the
                    // binder below.
                    __builder2.AddAttribute(51, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(((AltaLia.Prro.Documents.Models.Receipt.ReceiptHead)(object)(Receipt.Head)).RefundNumber));
                    __builder2.AddAttribute(52, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ((AltaLia.Prro.Documents.Models.Receipt.ReceiptHead)(object)(Receipt.Head)).RefundNumber = __value, ((AltaLia.Prro.Documents.Models.Receipt.ReceiptHead)(object)(Receipt.Head)).RefundNumber));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                }
                // Closes the header container. Every Open call needs exactly one matching Close on
                // the same path through the code, including inside the if blocks. Otherwise every
                // frame after it nests under the wrong parent.
                __builder2.CloseElement();
                __builder2.AddMarkupContent(53, "\r\n");
                __builder2.OpenElement(54, "div");
                __builder2.AddAttribute(55, "class", "primary-container");
                // Products section title. It is static markup, so it appears even when no products
                // exist.
                __builder2.AddMarkupContent(56, "<div class=\"support-title first\">Products:</div>");
                // While IsUploaded is false the section gets an add button. Once IsUploaded is
                // true, every add and delete control in the form is skipped. The inputs themselves
                // stay bound and editable, though, so the flag only changes which lists can grow
                // or shrink, not whether field values can change.
                if (!IsUploaded)
                {
                    __builder2.OpenElement(57, "div");
                    __builder2.AddAttribute(58, "class", "main-container__row support");
                    __builder2.AddMarkupContent(59, "\r\n            Додати продукт\r\n            ");
                    __builder2.OpenElement(60, "div");
                    __builder2.AddAttribute(61, "class", "title-block__actions btn_tooltip");
                    // The click goes through an EventCallback whose receiver is this component:
                    // AddBody runs, then the component re-renders, and only then does the new
                    // product appear in the loop below. The mouse event arguments are ignored.
                    __builder2.AddAttribute(62, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddBody()));
                    __builder2.AddMarkupContent(63, "<i class=\"icons-plus\"></i>");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // Walks Receipt.Body in enumeration order and builds one block per product. An
                // empty Body leaves just the title and, before upload, the add button.
                if (Receipt != null)
                {
                    // Each foreach iteration has its own body variable. Every lambda created in
                    // the iteration, including the field binders and the AddExcise, DeleteExcise
                    // and DeleteBody callbacks, therefore keeps referring to this product after
                    // the loop moves on.
                    foreach (var body in Receipt.Body)
                    {
                        // These sequence numbers repeat for every product, and no key is set on
                        // the block. Between renders the diff therefore pairs product blocks by
                        // position. When a product is removed from the middle, the blocks after it
                        // are patched in place with the next product's values instead of being
                        // moved, and the last block is dropped.
                        __builder2.OpenElement(64, "div");
                        __builder2.AddAttribute(65, "class", "secondary-container");
                        __builder2.AddMarkupContent(66, "<label>Amount:</label>\r\n                ");
                        __builder2.OpenElement(67, "input");
                        __builder2.AddAttribute(68, "class", "form-control");
                        __builder2.AddAttribute(69, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Amount));
                        // The setter writes into the object that the enumeration of Body yielded
                        // for this product. The binders for every field in the block assign to
                        // that same captured object.
                        __builder2.AddAttribute(70, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Amount = __value, body.Amount));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(71, "\r\n                ");
                        __builder2.AddMarkupContent(72, "<label>Barcode:</label>\r\n                ");
                        __builder2.OpenElement(73, "input");
                        __builder2.AddAttribute(74, "class", "form-control");
                        __builder2.AddAttribute(75, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Barcode));
                        __builder2.AddAttribute(76, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Barcode = __value, body.Barcode));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(77, "\r\n                ");
                        __builder2.AddMarkupContent(78, "<label>Code:</label>\r\n                ");
                        __builder2.OpenElement(79, "input");
                        __builder2.AddAttribute(80, "class", "form-control");
                        __builder2.AddAttribute(81, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Code));
                        __builder2.AddAttribute(82, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Code = __value, body.Code));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(83, "\r\n                ");
                        __builder2.AddMarkupContent(84, "<label>Cost:</label>\r\n                ");
                        __builder2.OpenElement(85, "input");
                        __builder2.AddAttribute(86, "class", "form-control");
                        __builder2.AddAttribute(87, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Cost));
                        __builder2.AddAttribute(88, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Cost = __value, body.Cost));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(89, "\r\n                ");
                        __builder2.AddMarkupContent(90, "<label>Description:</label>\r\n                ");
                        __builder2.OpenElement(91, "input");
                        __builder2.AddAttribute(92, "class", "form-control");
                        __builder2.AddAttribute(93, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Description));
                        __builder2.AddAttribute(94, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Description = __value, body.Description));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(95, "\r\n                ");
                        __builder2.AddMarkupContent(96, "<label>DiscountNumber:</label>\r\n                ");
                        __builder2.OpenElement(97, "input");
                        __builder2.AddAttribute(98, "class", "form-control");
                        __builder2.AddAttribute(99, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.DiscountNumber));
                        __builder2.AddAttribute(100, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.DiscountNumber = __value, body.DiscountNumber));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(101, "\r\n                ");
                        __builder2.AddMarkupContent(102, "<label>DiscountPercent:</label>\r\n                ");
                        __builder2.OpenElement(103, "input");
                        __builder2.AddAttribute(104, "class", "form-control");
                        __builder2.AddAttribute(105, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.DiscountPercent));
                        __builder2.AddAttribute(106, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.DiscountPercent = __value, body.DiscountPercent));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(107, "\r\n                ");
                        __builder2.AddMarkupContent(108, "<label>DiscountSum:</label>\r\n                ");
                        __builder2.OpenElement(109, "input");
                        __builder2.AddAttribute(110, "class", "form-control");
                        __builder2.AddAttribute(111, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.DiscountSum));
                        __builder2.AddAttribute(112, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.DiscountSum = __value, body.DiscountSum));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(113, "\r\n                ");
                        __builder2.AddMarkupContent(114, "<label>DiscountTax:</label>\r\n                ");
                        __builder2.OpenElement(115, "input");
                        __builder2.AddAttribute(116, "class", "form-control");
                        __builder2.AddAttribute(117, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.DiscountTax));
                        __builder2.AddAttribute(118, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.DiscountTax = __value, body.DiscountTax));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(119, "\r\n                ");
                        __builder2.AddMarkupContent(120, "<label>DiscountType:</label>\r\n                ");
                        __builder2.OpenElement(121, "input");
                        __builder2.AddAttribute(122, "class", "form-control");
                        __builder2.AddAttribute(123, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.DiscountType));
                        __builder2.AddAttribute(124, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.DiscountType = __value, body.DiscountType));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(125, "\r\n                ");
                        __builder2.AddMarkupContent(126, "<label>Dkpp:</label>\r\n                ");
                        __builder2.OpenElement(127, "input");
                        __builder2.AddAttribute(128, "class", "form-control");
                        __builder2.AddAttribute(129, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Dkpp));
                        __builder2.AddAttribute(130, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Dkpp = __value, body.Dkpp));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(131, "\r\n                ");
                        // Each product has its own list of excise labels, shown as a nested list
                        // with its own add button and one block per label.
                        __builder2.AddMarkupContent(132, "<div class=\"support-subtitle\">ExciseLabels:</div>");
                        if (!IsUploaded)
                        {
                            __builder2.OpenElement(133, "div");
                            __builder2.AddAttribute(134, "class", "main-container__row support");
                            __builder2.AddMarkupContent(135, "\r\n                        Додати акциз\r\n                        ");
                            __builder2.OpenElement(136, "div");
                            __builder2.AddAttribute(137, "class", "title-block__actions btn_tooltip");
                            // AddExcise receives the product whose block contains the button, so a
                            // new label is added to that product and to no other. The re-render
                            // afterwards shows it in the loop that follows.
                            __builder2.AddAttribute(138, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddExcise(body)));
                            __builder2.AddMarkupContent(139, "<i class=\"icons-plus\"></i>");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        // One tertiary-container per excise label of this product. Like the
                        // products themselves, the label blocks are paired by position when the
                        // list changes between renders.
                        foreach (var ex in body.ExciseLabels)
                        {
                            __builder2.OpenElement(140, "div");
                            __builder2.AddAttribute(141, "class", "tertiary-container");
                            __builder2.AddMarkupContent(142, "<label>Excise:</label>\r\n                        ");
                            __builder2.OpenElement(143, "input");
                            __builder2.AddAttribute(144, "class", "form-control");
                            __builder2.AddAttribute(145, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(ex.ExciseLabel));
                            // The binder captures the label object ex, so an edit goes to the
                            // ExciseLabel property of the label object that this block was
                            // rendered from.
                            __builder2.AddAttribute(146, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ex.ExciseLabel = __value, ex.ExciseLabel));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            // Each label gets its own delete button before upload. The button sits
                            // inside the label's tertiary-container, ahead of the Close that ends
                            // the block.
                            if (!IsUploaded)
                            {
                                __builder2.OpenElement(147, "div");
                                __builder2.AddAttribute(148, "class", "main-container__row support r");
                                __builder2.OpenElement(149, "div");
                                __builder2.AddAttribute(150, "class", "title-block__actions btn_tooltip");
                                // DeleteExcise takes the owning product first and the label
                                // second. DeletePayInfo further down takes them the other way
                                // round, child first and then parent, so check the argument order
                                // when copying either pattern.
                                __builder2.AddAttribute(151, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteExcise(body, ex)));
                                __builder2.AddMarkupContent(152, "<i class=\"icons-trash\"></i>");
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }
                            // Closes this label's block. The product fields that follow go back
                            // into the product's secondary-container.
                            __builder2.CloseElement();
                        }
                        // The remaining product fields come after the excise list. Letters, Name,
                        // Price and Uktzed therefore appear below the labels inside the same
                        // product block, not next to the fields above it.
                        __builder2.AddMarkupContent(153, "<label>Letters:</label>\r\n                ");
                        __builder2.OpenElement(154, "input");
                        __builder2.AddAttribute(155, "class", "form-control");
                        __builder2.AddAttribute(156, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Letters));
                        __builder2.AddAttribute(157, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Letters = __value, body.Letters));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(158, "\r\n                ");
                        __builder2.AddMarkupContent(159, "<label>Name:</label>\r\n                ");
                        __builder2.OpenElement(160, "input");
                        __builder2.AddAttribute(161, "class", "form-control");
                        __builder2.AddAttribute(162, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Name));
                        __builder2.AddAttribute(163, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Name = __value, body.Name));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(164, "\r\n                ");
                        __builder2.AddMarkupContent(165, "<label>Price:</label>\r\n                ");
                        __builder2.OpenElement(166, "input");
                        __builder2.AddAttribute(167, "class", "form-control");
                        __builder2.AddAttribute(168, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Price));
                        __builder2.AddAttribute(169, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Price = __value, body.Price));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(170, "\r\n                ");
                        __builder2.AddMarkupContent(171, "<label>Uktzed:</label>\r\n                ");
                        __builder2.OpenElement(172, "input");
                        __builder2.AddAttribute(173, "class", "form-control");
                        __builder2.AddAttribute(174, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(body.Uktzed));
                        __builder2.AddAttribute(175, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => body.Uktzed = __value, body.Uktzed));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        // The product's delete button is the last thing in its block, after all
                        // the fields and the excise list.
                        if (!IsUploaded)
                        {
                            __builder2.OpenElement(176, "div");
                            __builder2.AddAttribute(177, "class", "main-container__row support r");
                            __builder2.OpenElement(178, "div");
                            __builder2.AddAttribute(179, "class", "title-block__actions btn_tooltip");
                            // DeleteBody receives the product object itself, not an index. After
                            // it runs, the component re-renders and the loop builds one block
                            // fewer.
                            __builder2.AddAttribute(180, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteBody(body)));
                            __builder2.AddMarkupContent(181, "<i class=\"icons-trash\"></i>");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        // Closes this product's block. The next iteration opens a new one with the
                        // same sequence numbers.
                        __builder2.CloseElement();
                    }
                }
                // Closes the products section. It sits outside the loop, so the container, its
                // title and the add button are emitted whether Body is empty or not.
                __builder2.CloseElement();
                __builder2.AddMarkupContent(182, "\r\n");
                __builder2.OpenElement(183, "div");
                __builder2.AddAttribute(184, "class", "primary-container");
                // Payments section. The title and, before upload, the add button are always
                // emitted, even when there are no payments.
                __builder2.AddMarkupContent(185, "<div class=\"support-title\">Pay:</div>");
                if (!IsUploaded)
                {
                    __builder2.OpenElement(186, "div");
                    __builder2.AddAttribute(187, "class", "main-container__row support");
                    __builder2.AddMarkupContent(188, "\r\n            Додати оплату\r\n            ");
                    __builder2.OpenElement(189, "div");
                    __builder2.AddAttribute(190, "class", "title-block__actions btn_tooltip");
                    // AddPay runs through this component, and the re-render afterwards adds the
                    // new payment's block below.
                    __builder2.AddAttribute(191, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddPay()));
                    __builder2.AddMarkupContent(192, "<i class=\"icons-plus\"></i>");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // When Receipt.Pay is null, no payment blocks are built and the section shows only
                // its title and, before upload, the add button.
                if (Receipt.Pay != null)
                {
                    // One block per payment. Each iteration captures its own pay variable, so the
                    // binders and the AddPayInfo, DeletePayInfo and DeletePay callbacks all stay
                    // tied to this payment.
                    foreach (var pay in Receipt.Pay)
                    {
                        __builder2.OpenElement(193, "div");
                        __builder2.AddAttribute(194, "class", "secondary-container");
                        __builder2.AddMarkupContent(195, "<label>Code:</label>\r\n                ");
                        __builder2.OpenElement(196, "input");
                        __builder2.AddAttribute(197, "class", "form-control");
                        __builder2.AddAttribute(198, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(pay.Code));
                        __builder2.AddAttribute(199, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => pay.Code = __value, pay.Code));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(200, "\r\n                ");
                        __builder2.AddMarkupContent(201, "<label>Name:</label>\r\n                ");
                        __builder2.OpenElement(202, "input");
                        __builder2.AddAttribute(203, "class", "form-control");
                        __builder2.AddAttribute(204, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(pay.Name));
                        __builder2.AddAttribute(205, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => pay.Name = __value, pay.Name));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(206, "\r\n                ");
                        // Each payment owns a list of payment details, shown as a nested list with
                        // its own add button, just as products hold excise labels.
                        __builder2.AddMarkupContent(207, "<div class=\"support-subtitle\">Pay infos</div>");
                        if (!IsUploaded)
                        {
                            __builder2.OpenElement(208, "div");
                            __builder2.AddAttribute(209, "class", "main-container__row support");
                            __builder2.AddMarkupContent(210, "\r\n                        Додати інформацію про оплату\r\n                        ");
                            __builder2.OpenElement(211, "div");
                            __builder2.AddAttribute(212, "class", "title-block__actions btn_tooltip");
                            // AddPayInfo receives the payment whose block contains the button, so
                            // the new detail is attached to that payment only.
                            __builder2.AddAttribute(213, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddPayInfo(pay)));
                            __builder2.AddMarkupContent(214, "<i class=\"icons-plus\"></i>");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        // One tertiary-container per payment detail. Its fields are written
                        // straight into the captured info object, and the blocks are paired by
                        // position between renders.
                        foreach (var info in pay.PayInfo)
                        {
                            __builder2.OpenElement(215, "div");
                            __builder2.AddAttribute(216, "class", "tertiary-container");
                            __builder2.AddMarkupContent(217, "<label>AcquirerName</label>\r\n                        ");
                            __builder2.OpenElement(218, "input");
                            __builder2.AddAttribute(219, "class", "form-control");
                            __builder2.AddAttribute(220, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.AcquirerName));
                            __builder2.AddAttribute(221, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.AcquirerName = __value, info.AcquirerName));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(222, "\r\n                        ");
                            __builder2.AddMarkupContent(223, "<label>AcquirerNumber</label>\r\n                        ");
                            __builder2.OpenElement(224, "input");
                            __builder2.AddAttribute(225, "class", "form-control");
                            __builder2.AddAttribute(226, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.AcquirerNumber));
                            __builder2.AddAttribute(227, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.AcquirerNumber = __value, info.AcquirerNumber));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(228, "\r\n                        ");
                            __builder2.AddMarkupContent(229, "<label>AcquirerTransactionId</label>\r\n                        ");
                            __builder2.OpenElement(230, "input");
                            __builder2.AddAttribute(231, "class", "form-control");
                            __builder2.AddAttribute(232, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.AcquirerTransactionId));
                            __builder2.AddAttribute(233, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.AcquirerTransactionId = __value, info.AcquirerTransactionId));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(234, "\r\n                        ");
                            __builder2.AddMarkupContent(235, "<label>AuthorizationCode</label>\r\n                        ");
                            __builder2.OpenElement(236, "input");
                            __builder2.AddAttribute(237, "class", "form-control");
                            __builder2.AddAttribute(238, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.AuthorizationCode));
                            __builder2.AddAttribute(239, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.AuthorizationCode = __value, info.AuthorizationCode));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(240, "\r\n                        ");
                            __builder2.AddMarkupContent(241, "<label>Commission</label>\r\n                        ");
                            __builder2.OpenElement(242, "input");
                            __builder2.AddAttribute(243, "class", "form-control");
                            __builder2.AddAttribute(244, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.Commission));
                            __builder2.AddAttribute(245, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.Commission = __value, info.Commission));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(246, "\r\n                        ");
                            __builder2.AddMarkupContent(247, "<label>Details</label>\r\n                        ");
                            __builder2.OpenElement(248, "input");
                            __builder2.AddAttribute(249, "class", "form-control");
                            __builder2.AddAttribute(250, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.Details));
                            __builder2.AddAttribute(251, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.Details = __value, info.Details));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(252, "\r\n                        ");
                            __builder2.AddMarkupContent(253, "<label>Name</label>\r\n                        ");
                            __builder2.OpenElement(254, "input");
                            __builder2.AddAttribute(255, "class", "form-control");
                            __builder2.AddAttribute(256, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.Name));
                            __builder2.AddAttribute(257, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.Name = __value, info.Name));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(258, "\r\n                        ");
                            __builder2.AddMarkupContent(259, "<label>PosTransactionDateTime</label>\r\n                        ");
                            __builder2.OpenElement(260, "input");
                            __builder2.AddAttribute(261, "class", "form-control");
                            // The date-time field here is a plain text input like the others. Its
                            // text is converted to the property's declared type only when the
                            // change event arrives.
                            __builder2.AddAttribute(262, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.PosTransactionDateTime));
                            __builder2.AddAttribute(263, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.PosTransactionDateTime = __value, info.PosTransactionDateTime));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(264, "\r\n                        ");
                            __builder2.AddMarkupContent(265, "<label>PosTransactionNumber</label>\r\n                        ");
                            __builder2.OpenElement(266, "input");
                            __builder2.AddAttribute(267, "class", "form-control");
                            __builder2.AddAttribute(268, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.PosTransactionNumber));
                            __builder2.AddAttribute(269, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.PosTransactionNumber = __value, info.PosTransactionNumber));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(270, "\r\n                        ");
                            __builder2.AddMarkupContent(271, "<label>Sum</label>\r\n                        ");
                            __builder2.OpenElement(272, "input");
                            __builder2.AddAttribute(273, "class", "form-control");
                            __builder2.AddAttribute(274, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.Sum));
                            __builder2.AddAttribute(275, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.Sum = __value, info.Sum));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(276, "\r\n                        ");
                            __builder2.AddMarkupContent(277, "<label>TaxNumber</label>\r\n                        ");
                            __builder2.OpenElement(278, "input");
                            __builder2.AddAttribute(279, "class", "form-control");
                            __builder2.AddAttribute(280, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(info.TaxNumber));
                            __builder2.AddAttribute(281, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => info.TaxNumber = __value, info.TaxNumber));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            if (!IsUploaded)
                            {
                                __builder2.OpenElement(282, "div");
                                __builder2.AddAttribute(283, "class", "main-container__row support r");
                                __builder2.OpenElement(284, "div");
                                __builder2.AddAttribute(285, "class", "title-block__actions btn_tooltip");
                                // DeletePayInfo takes the detail first and its payment second,
                                // unlike DeleteExcise. The lambda captures both variables of this
                                // iteration, so the right pair is passed even after the loops have
                                // finished.
                                __builder2.AddAttribute(286, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeletePayInfo(info, pay)));
                                __builder2.AddMarkupContent(287, "<i class=\"icons-trash\"></i>");
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                        }
                        // Provided, Remains and Sum come after the detail list, so they appear at
                        // the bottom of the payment block.
                        __builder2.AddMarkupContent(288, "<label>Provided</label>\r\n                ");
                        __builder2.OpenElement(289, "input");
                        __builder2.AddAttribute(290, "class", "form-control");
                        // Provided, Remains and Sum are separate inputs. Nothing in this method
                        // recomputes one from the others, so each keeps whatever the user enters.
                        __builder2.AddAttribute(291, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(pay.Provided));
                        __builder2.AddAttribute(292, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => pay.Provided = __value, pay.Provided));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(293, "\r\n                ");
                        __builder2.AddMarkupContent(294, "<label>Remains</label>\r\n                ");
                        __builder2.OpenElement(295, "input");
                        __builder2.AddAttribute(296, "class", "form-control");
                        __builder2.AddAttribute(297, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(pay.Remains));
                        __builder2.AddAttribute(298, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => pay.Remains = __value, pay.Remains));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(299, "\r\n                ");
                        __builder2.AddMarkupContent(300, "<label>Sum</label>\r\n                ");
                        __builder2.OpenElement(301, "input");
                        __builder2.AddAttribute(302, "class", "form-control");
                        __builder2.AddAttribute(303, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(pay.Sum));
                        __builder2.AddAttribute(304, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => pay.Sum = __value, pay.Sum));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        if (!IsUploaded)
                        {
                            __builder2.OpenElement(305, "div");
                            __builder2.AddAttribute(306, "class", "main-container__row support r");
                            __builder2.OpenElement(307, "div");
                            __builder2.AddAttribute(308, "class", "title-block__actions btn_tooltip");
                            // DeletePay receives the payment object. Its details go with it from
                            // the form, because they are rendered only from inside the payment's
                            // block.
                            __builder2.AddAttribute(309, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeletePay(pay)));
                            __builder2.AddMarkupContent(310, "<i class=\"icons-trash\"></i>");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                    }
                }
                // Closes the payments section outside the null check, so the section container is
                // emitted even when Pay is null.
                __builder2.CloseElement();
                // Ptks is a single object, not a list. It is rendered only when Receipt.Ptks is
                // set, and the form has no button to create or remove it. Whether the block
                // appears therefore depends entirely on how Receipt was filled before rendering.
                if (Receipt.Ptks != null)
                {
                    __builder2.OpenElement(311, "div");
                    __builder2.AddAttribute(312, "class", "primary-container");
                    __builder2.AddMarkupContent(313, "<div class=\"support-title\">Ptks:</div>\r\n        ");
                    __builder2.AddMarkupContent(314, "<label>AcquirerName</label>\r\n        ");
                    __builder2.OpenElement(315, "input");
                    __builder2.AddAttribute(316, "class", "form-control");
                    // The Ptks setters read Receipt.Ptks again at the moment the change arrives.
                    // If Receipt.Ptks is replaced between render and edit, the value lands in the
                    // object present at that moment, not in the one that was displayed.
                    __builder2.AddAttribute(317, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.AcquirerName));
                    __builder2.AddAttribute(318, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.AcquirerName = __value, Receipt.Ptks.AcquirerName));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(319, "\r\n        ");
                    __builder2.AddMarkupContent(320, "<label>AcquirerNumber</label>\r\n        ");
                    __builder2.OpenElement(321, "input");
                    __builder2.AddAttribute(322, "class", "form-control");
                    __builder2.AddAttribute(323, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.AcquirerNumber));
                    __builder2.AddAttribute(324, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.AcquirerNumber = __value, Receipt.Ptks.AcquirerNumber));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(325, "\r\n        ");
                    __builder2.AddMarkupContent(326, "<label>AcquirerTransactionId</label>\r\n        ");
                    __builder2.OpenElement(327, "input");
                    __builder2.AddAttribute(328, "class", "form-control");
                    __builder2.AddAttribute(329, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.AcquirerTransactionId));
                    __builder2.AddAttribute(330, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.AcquirerTransactionId = __value, Receipt.Ptks.AcquirerTransactionId));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(331, "\r\n        ");
                    __builder2.AddMarkupContent(332, "<label>AuthorizationCode</label>\r\n        ");
                    __builder2.OpenElement(333, "input");
                    __builder2.AddAttribute(334, "class", "form-control");
                    __builder2.AddAttribute(335, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.AuthorizationCode));
                    __builder2.AddAttribute(336, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.AuthorizationCode = __value, Receipt.Ptks.AuthorizationCode));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(337, "\r\n        ");
                    __builder2.AddMarkupContent(338, "<label>BankCode</label>\r\n        ");
                    __builder2.OpenElement(339, "input");
                    __builder2.AddAttribute(340, "class", "form-control");
                    __builder2.AddAttribute(341, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.BankCode));
                    __builder2.AddAttribute(342, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.BankCode = __value, Receipt.Ptks.BankCode));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(343, "\r\n        ");
                    __builder2.AddMarkupContent(344, "<label>BankName</label>\r\n        ");
                    __builder2.OpenElement(345, "input");
                    __builder2.AddAttribute(346, "class", "form-control");
                    __builder2.AddAttribute(347, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.BankName));
                    __builder2.AddAttribute(348, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.BankName = __value, Receipt.Ptks.BankName));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(349, "\r\n        ");
                    __builder2.AddMarkupContent(350, "<label>Details</label>\r\n        ");
                    __builder2.OpenElement(351, "input");
                    __builder2.AddAttribute(352, "class", "form-control");
                    __builder2.AddAttribute(353, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.Details));
                    __builder2.AddAttribute(354, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.Details = __value, Receipt.Ptks.Details));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(355, "\r\n        ");
                    __builder2.AddMarkupContent(356, "<label>DeviceId</label>\r\n        ");
                    __builder2.OpenElement(357, "input");
                    __builder2.AddAttribute(358, "class", "form-control");
                    __builder2.AddAttribute(359, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.DeviceId));
                    __builder2.AddAttribute(360, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.DeviceId = __value, Receipt.Ptks.DeviceId));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(361, "\r\n        ");
                    __builder2.AddMarkupContent(362, "<label>Name</label>\r\n        ");
                    __builder2.OpenElement(363, "input");
                    __builder2.AddAttribute(364, "class", "form-control");
                    __builder2.AddAttribute(365, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.Name));
                    __builder2.AddAttribute(366, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.Name = __value, Receipt.Ptks.Name));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(367, "\r\n        ");
                    __builder2.AddMarkupContent(368, "<label>OperationNumber</label>\r\n        ");
                    __builder2.OpenElement(369, "input");
                    __builder2.AddAttribute(370, "class", "form-control");
                    __builder2.AddAttribute(371, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.OperationNumber));
                    __builder2.AddAttribute(372, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.OperationNumber = __value, Receipt.Ptks.OperationNumber));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(373, "\r\n        ");
                    __builder2.AddMarkupContent(374, "<label>OperationSystemNumber</label>\r\n        ");
                    __builder2.OpenElement(375, "input");
                    __builder2.AddAttribute(376, "class", "form-control");
                    __builder2.AddAttribute(377, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.OperationSystemNumber));
                    __builder2.AddAttribute(378, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.OperationSystemNumber = __value, Receipt.Ptks.OperationSystemNumber));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(379, "\r\n        ");
                    __builder2.AddMarkupContent(380, "<label>OperatorIpn</label>\r\n        ");
                    __builder2.OpenElement(381, "input");
                    __builder2.AddAttribute(382, "class", "form-control");
                    __builder2.AddAttribute(383, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.OperatorIpn));
                    __builder2.AddAttribute(384, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.OperatorIpn = __value, Receipt.Ptks.OperatorIpn));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(385, "\r\n        ");
                    __builder2.AddMarkupContent(386, "<label>PaySystemIpn</label>\r\n        ");
                    __builder2.OpenElement(387, "input");
                    __builder2.AddAttribute(388, "class", "form-control");
                    __builder2.AddAttribute(389, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.PaySystemIpn));
                    __builder2.AddAttribute(390, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.PaySystemIpn = __value, Receipt.Ptks.PaySystemIpn));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(391, "\r\n        ");
                    __builder2.AddMarkupContent(392, "<label>PaySystemName</label>\r\n        ");
                    __builder2.OpenElement(393, "input");
                    __builder2.AddAttribute(394, "class", "form-control");
                    __builder2.AddAttribute(395, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.PaySystemName));
                    __builder2.AddAttribute(396, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.PaySystemName = __value, Receipt.Ptks.PaySystemName));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(397, "\r\n        ");
                    __builder2.AddMarkupContent(398, "<label>PosTransactionDateTime</label>\r\n        ");
                    __builder2.OpenElement(399, "input");
                    __builder2.AddAttribute(400, "class", "form-control");
                    __builder2.AddAttribute(401, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.PosTransactionDateTime));
                    __builder2.AddAttribute(402, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.PosTransactionDateTime = __value, Receipt.Ptks.PosTransactionDateTime));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(403, "\r\n        ");
                    __builder2.AddMarkupContent(404, "<label>PosTransactionNumber</label>\r\n        ");
                    __builder2.OpenElement(405, "input");
                    __builder2.AddAttribute(406, "class", "form-control");
                    __builder2.AddAttribute(407, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.PosTransactionNumber));
                    __builder2.AddAttribute(408, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.PosTransactionNumber = __value, Receipt.Ptks.PosTransactionNumber));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(409, "\r\n        ");
                    __builder2.AddMarkupContent(410, "<label>TerminalAddress</label>\r\n        ");
                    __builder2.OpenElement(411, "input");
                    __builder2.AddAttribute(412, "class", "form-control");
                    __builder2.AddAttribute(413, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.TerminalAddress));
                    __builder2.AddAttribute(414, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.TerminalAddress = __value, Receipt.Ptks.TerminalAddress));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(415, "\r\n        ");
                    __builder2.AddMarkupContent(416, "<label>TerminalNumber</label>\r\n        ");
                    __builder2.OpenElement(417, "input");
                    __builder2.AddAttribute(418, "class", "form-control");
                    __builder2.AddAttribute(419, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Ptks.TerminalNumber));
                    __builder2.AddAttribute(420, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Ptks.TerminalNumber = __value, Receipt.Ptks.TerminalNumber));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    // Closes the Ptks container. Open and Close are both inside the null check, so
                    // skipping the block leaves the frames balanced.
                    __builder2.CloseElement();
                }
                // Taxes section. Unlike Pay and Ptks, it is emitted without any condition.
                __builder2.OpenElement(421, "div");
                __builder2.AddAttribute(422, "class", "primary-container");
                __builder2.AddMarkupContent(423, "<div class=\"support-title\">Taxes:</div>");
                if (!IsUploaded)
                {
                    __builder2.OpenElement(424, "div");
                    __builder2.AddAttribute(425, "class", "main-container__row support");
                    __builder2.AddMarkupContent(426, "\r\n            Додати податки\r\n            ");
                    __builder2.OpenElement(427, "div");
                    __builder2.AddAttribute(428, "class", "title-block__actions btn_tooltip");
                    // AddTaxes runs through this component, and the re-render afterwards shows the
                    // new entry at the end of the list below.
                    __builder2.AddAttribute(429, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddTaxes()));
                    __builder2.AddMarkupContent(430, "<i class=\"icons-plus\"></i>");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // One block per tax entry, in enumeration order. Entries are not grouped or merged
                // by Letter, so two entries with the same letter both appear and are edited
                // separately.
                foreach (var tax in Receipt.Tax)
                {
                    __builder2.OpenElement(431, "div");
                    __builder2.AddAttribute(432, "class", "secondary-container");
                    __builder2.AddMarkupContent(433, "<label>Letter</label>\r\n            ");
                    __builder2.OpenElement(434, "input");
                    __builder2.AddAttribute(435, "class", "form-control");
                    // The tax Letter field and a product's Letters field are separate inputs.
                    // Nothing in this form links them or checks that they match.
                    __builder2.AddAttribute(436, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.Letter));
                    __builder2.AddAttribute(437, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.Letter = __value, tax.Letter));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(438, "\r\n            ");
                    __builder2.AddMarkupContent(439, "<label>Name</label>\r\n            ");
                    __builder2.OpenElement(440, "input");
                    __builder2.AddAttribute(441, "class", "form-control");
                    __builder2.AddAttribute(442, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.Name));
                    __builder2.AddAttribute(443, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.Name = __value, tax.Name));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(444, "\r\n            ");
                    __builder2.AddMarkupContent(445, "<label>Percent</label>\r\n            ");
                    __builder2.OpenElement(446, "input");
                    __builder2.AddAttribute(447, "class", "form-control");
                    __builder2.AddAttribute(448, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.Percent));
                    __builder2.AddAttribute(449, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.Percent = __value, tax.Percent));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(450, "\r\n            ");
                    __builder2.AddMarkupContent(451, "<label>SourceSum</label>\r\n            ");
                    __builder2.OpenElement(452, "input");
                    __builder2.AddAttribute(453, "class", "form-control");
                    __builder2.AddAttribute(454, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.SourceSum));
                    __builder2.AddAttribute(455, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.SourceSum = __value, tax.SourceSum));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(456, "\r\n            ");
                    __builder2.AddMarkupContent(457, "<label>Sum</label>\r\n            ");
                    __builder2.OpenElement(458, "input");
                    __builder2.AddAttribute(459, "class", "form-control");
                    __builder2.AddAttribute(460, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.Sum));
                    __builder2.AddAttribute(461, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.Sum = __value, tax.Sum));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(462, "\r\n            ");
                    __builder2.AddMarkupContent(463, "<label>Turnover</label>\r\n            ");
                    __builder2.OpenElement(464, "input");
                    __builder2.AddAttribute(465, "class", "form-control");
                    __builder2.AddAttribute(466, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.Turnover));
                    __builder2.AddAttribute(467, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.Turnover = __value, tax.Turnover));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(468, "\r\n            ");
                    __builder2.AddMarkupContent(469, "<label>TurnoverDiscount</label>\r\n            ");
                    __builder2.OpenElement(470, "input");
                    __builder2.AddAttribute(471, "class", "form-control");
                    __builder2.AddAttribute(472, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.TurnoverDiscount));
                    __builder2.AddAttribute(473, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.TurnoverDiscount = __value, tax.TurnoverDiscount));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(474, "\r\n            ");
                    __builder2.AddMarkupContent(475, "<label>Type</label>\r\n            ");
                    __builder2.OpenElement(476, "input");
                    __builder2.AddAttribute(477, "class", "form-control");
                    __builder2.AddAttribute(478, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(tax.Type));
                    __builder2.AddAttribute(479, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => tax.Type = __value, tax.Type));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    if (!IsUploaded)
                    {
                        __builder2.OpenElement(480, "div");
                        __builder2.AddAttribute(481, "class", "main-container__row support r");
                        __builder2.OpenElement(482, "div");
                        __builder2.AddAttribute(483, "class", "title-block__actions btn_tooltip");
                        // DeleteTax receives the tax object captured by this iteration, so the
                        // button always removes the entry whose block contains it.
                        __builder2.AddAttribute(484, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteTax(tax)));
                        __builder2.AddMarkupContent(485, "<i class=\"icons-trash\"></i>");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }
                // Closes the taxes section. Everything that follows is the totals block.
                __builder2.CloseElement();
                __builder2.AddMarkupContent(486, "\r\n");
                // The totals section edits the single Receipt.Total object in place and has no add
                // or delete buttons. None of its values are recalculated here from the products,
                // payments or taxes; each field holds only what was loaded or what the user typed
                // into it.
                __builder2.OpenElement(487, "div");
                __builder2.AddAttribute(488, "class", "primary-container");
                __builder2.AddMarkupContent(489, "<div class=\"support-title\">Total</div>\r\n    ");
                __builder2.AddMarkupContent(490, "<label>Commission</label>\r\n    ");
                __builder2.OpenElement(491, "input");
                __builder2.AddAttribute(492, "class", "form-control");
                __builder2.AddAttribute(493, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.Commission));
                __builder2.AddAttribute(494, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.Commission = __value, Receipt.Total.Commission));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(495, "\r\n    ");
                __builder2.AddMarkupContent(496, "<label>DiscountPercent</label>\r\n    ");
                __builder2.OpenElement(497, "input");
                __builder2.AddAttribute(498, "class", "form-control");
                __builder2.AddAttribute(499, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.DiscountPercent));
                __builder2.AddAttribute(500, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.DiscountPercent = __value, Receipt.Total.DiscountPercent));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(501, "\r\n    ");
                __builder2.AddMarkupContent(502, "<label>DiscountSum</label>\r\n    ");
                __builder2.OpenElement(503, "input");
                __builder2.AddAttribute(504, "class", "form-control");
                __builder2.AddAttribute(505, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.DiscountSum));
                __builder2.AddAttribute(506, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.DiscountSum = __value, Receipt.Total.DiscountSum));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(507, "\r\n    ");
                __builder2.AddMarkupContent(508, "<label>DiscountType</label>\r\n    ");
                __builder2.OpenElement(509, "input");
                __builder2.AddAttribute(510, "class", "form-control");
                __builder2.AddAttribute(511, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.DiscountType));
                __builder2.AddAttribute(512, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.DiscountType = __value, Receipt.Total.DiscountType));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(513, "\r\n    ");
                __builder2.AddMarkupContent(514, "<label>NoRoundSum</label>\r\n    ");
                __builder2.OpenElement(515, "input");
                __builder2.AddAttribute(516, "class", "form-control");
                __builder2.AddAttribute(517, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.NoRoundSum));
                __builder2.AddAttribute(518, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.NoRoundSum = __value, Receipt.Total.NoRoundSum));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(519, "\r\n    ");
                __builder2.AddMarkupContent(520, "<label>NoTaxSum</label>\r\n    ");
                __builder2.OpenElement(521, "input");
                __builder2.AddAttribute(522, "class", "form-control");
                __builder2.AddAttribute(523, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.NoTaxSum));
                __builder2.AddAttribute(524, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.NoTaxSum = __value, Receipt.Total.NoTaxSum));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(525, "\r\n    ");
                __builder2.AddMarkupContent(526, "<label>RoundSum</label>\r\n    ");
                __builder2.OpenElement(527, "input");
                __builder2.AddAttribute(528, "class", "form-control");
                __builder2.AddAttribute(529, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.RoundSum));
                __builder2.AddAttribute(530, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.RoundSum = __value, Receipt.Total.RoundSum));
                __builder2.SetUpdatesAttributeName("value");
                // The rounded and unrounded sums are independent inputs. Changing one leaves the
                // other and TotalSum unchanged.
                __builder2.CloseElement();
                __builder2.AddMarkupContent(531, "\r\n    ");
                __builder2.AddMarkupContent(532, "<label>TotalSum</label>\r\n    ");
                __builder2.OpenElement(533, "input");
                __builder2.AddAttribute(534, "class", "form-control");
                __builder2.AddAttribute(535, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Receipt.Total.TotalSum));
                __builder2.AddAttribute(536, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Receipt.Total.TotalSum = __value, Receipt.Total.TotalSum));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                // Closes the totals container, the last frame in the child content. The fragment
                // must finish with all of its elements closed, because EditForm inserts it inside
                // its form element.
                __builder2.CloseElement();
            }
            ));
            // Closes the EditForm after its three attributes. The child content lambda was only
            // stored as a parameter and runs later, when EditForm renders it with its EditContext.
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
