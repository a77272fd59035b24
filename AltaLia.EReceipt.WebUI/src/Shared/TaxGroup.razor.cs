/*
 * Renders a Blazor component, built by hand with RenderTreeBuilder, that lists the current tax
 * definitions and offers a form for adding another. BuildRenderTree first draws one row per entry
 * in TaxSymbols: composite entries go to RenderCompositeTax, which looks up its two referenced
 * letters in the same collection, and all others go to RenderSimpleTax. It then draws a header
 * whose checkbox toggles IsComposedGroup, and that flag decides whether the simple or the
 * composite add block follows. Every select, input and button hands its event to handlers
 * inherited from TaxGroupBase, so those handlers and the selection fields they share with this
 * markup carry all edits. Each render method draws its sequence numbers from its own fixed range,
 * so Blazor's diffing can match nodes between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace AltaLia.EReceipt.WebUI.Shared;

public class TaxGroup : TaxGroupBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "added_taxsymbols");
        // A null or empty TaxSymbols renders a single placeholder item instead of rows, so the
        // loop below never sees null.
        if (TaxSymbols != null && TaxSymbols.Any())
        {
            foreach (TaxDefinition tax in TaxSymbols)
            {
                // Every type except Composite takes the simple path, including any type other than
                // Tax and Excise.
                if (tax.Type != TaxType.Composite)
                {
                    RenderSimpleTax(builder, tax);
                }
                else
                {
                    RenderCompositeTax(builder, tax);
                }
            }
        }
        else
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "added_taxsymbols__item no-items");
            builder.AddContent(72, Localizer["no_taxsymbols"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        // Sequence numbers resume after the ranges used by the two row renderers (2–69) and the
        // placeholder (70–72). This keeps every position in the tree distinct.
        builder.AddMarkupContent(73, "\r\n");

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "form-group store-settings-edit__input-group");
        RenderAddHeader(builder);
        builder.AddMarkupContent(96, "\r\n\t");
        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "add_taxsymbols__select-block");
        // The header checkbox rendered just above writes IsComposedGroup. Its value picks which
        // add form appears on the next render.
        if (!IsComposedGroup)
        {
            RenderSimpleAddBlock(builder);
        }
        else
        {
            RenderCompositeAddBlock(builder);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Two-way mapping: Tax gets the tax label and every other type gets the excise label. It is
    /// used only for the two letters that make up a composite row.
    /// </summary>
    private string TaxLabel(TaxType type)
    {
        return type == TaxType.Tax ? Localizer["tax_code"].Value : Localizer["exise_code"].Value;
    }

    /// <summary>
    /// First throws InvalidOperationException when no entry has the letter. A composite row can
    /// therefore render only while both of its referenced letters are still present in TaxSymbols.
    /// It is called only after TaxSymbols was found non-null.
    /// </summary>
    private TaxDefinition FindByLetter(char letter)
    {
        return TaxSymbols.First(f => f.Letter == letter);
    }

    private void RenderSimpleTax(RenderTreeBuilder builder, TaxDefinition tax)
    {
        // Three-way label: Tax and Excise get their own keys, and any other non-composite type
        // falls through to the pensionable label.
        string label = tax.Type == TaxType.Tax
            ? Localizer["tax_code"].Value
            : tax.Type == TaxType.Excise
                ? Localizer["exise_code"].Value
                : Localizer["pensionable_code"].Value;

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "added_taxsymbols__item");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "letter");
        builder.OpenElement(6, "span");
        builder.AddContent(7, label);
        builder.AddMarkupContent(8, ":\r\n\t\t\t\t\t\t");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n\t\t\t\t\t\t");
        builder.AddContent(10, tax.Letter);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n\t\t\t\t\t");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "composite-group");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tax-percentage");
        builder.AddContent(16, tax.Percent);
        builder.AddMarkupContent(17, " %\r\n\t\t\t\t\t\t");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n\t\t\t\t\t");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "actions");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "actions_button delete-button");
        // The foreach variable is fresh on each pass, so each row's delete button removes its own
        // letter, not the last one in the loop.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTaxGroup(tax.Letter)));
        builder.AddMarkupContent(24, "\r\n\t\t\t\t\t\t\t&times;\r\n\t\t\t\t\t\t");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Reads positions 0 and 1 of LettersReference, so a composite entry needs at least two
    /// references. The first one fills the tax slot and the second fills the excise slot.
    /// </summary>
    private void RenderCompositeTax(RenderTreeBuilder builder, TaxDefinition tax)
    {
        char firstLetter = tax.LettersReference[0];
        char secondLetter = tax.LettersReference[1];

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "added_taxsymbols__item");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "letter");
        builder.OpenElement(29, "span");
        builder.AddContent(30, Localizer["common_letter"].Value);
        builder.AddMarkupContent(31, ":&nbsp;\r\n\t\t\t\t\t\t");
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n\t\t\t\t\t\t");
        builder.AddContent(33, tax.Letter);
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n\t\t\t\t\t");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "composite-group");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "tax-letter");
        builder.OpenElement(39, "span");
        // Each referenced letter is looked up twice, once for its label and once for its
        // percentage. Each lookup is a linear scan of TaxSymbols.
        builder.AddContent(40, TaxLabel(FindByLetter(firstLetter).Type));
        builder.AddMarkupContent(41, ":\r\n\t\t\t\t\t\t\t");
        builder.CloseElement();
        builder.AddMarkupContent(42, "\r\n\r\n\t\t\t\t\t\t\t");
        builder.AddContent(43, firstLetter);
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n\t\t\t\t\t\t");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "tax-percentage");
        builder.AddContent(47, FindByLetter(firstLetter).Percent);
        builder.AddMarkupContent(48, " %\r\n\t\t\t\t\t\t");
        builder.CloseElement();
        builder.AddMarkupContent(49, "\r\n\t\t\t\t\t\t");
        // A fixed raw-markup separator between the two halves of the composite row.
        builder.AddMarkupContent(50, "<span>|</span>\r\n\t\t\t\t\t\t");

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "excise-letter");
        builder.OpenElement(53, "span");
        builder.AddContent(54, TaxLabel(FindByLetter(secondLetter).Type));
        builder.AddMarkupContent(55, ":\r\n\t\t\t\t\t\t\t");
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n\t\t\t\t\t\t\t");
        builder.AddContent(57, secondLetter);
        builder.CloseElement();
        builder.AddMarkupContent(58, "\r\n\t\t\t\t\t\t");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "excise-percentage");
        builder.AddContent(61, FindByLetter(secondLetter).Percent);
        builder.AddMarkupContent(62, " %\r\n\t\t\t\t\t\t");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(63, "\r\n\t\t\t\t\t");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "actions");
        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "actions_button delete-button");
        // Deletion is keyed by the composite's own letter, not by the letters it references.
        builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTaxGroup(tax.Letter)));
        builder.AddMarkupContent(69, "\r\n\t\t\t\t\t\t\t&times;\r\n\t\t\t\t\t\t");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderAddHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "add_taxsymbols__header-block");
        builder.OpenElement(78, "label");
        builder.AddAttribute(79, "class", "tax-title");
        builder.AddAttribute(80, "for", "tax-title");
        builder.AddContent(81, Localizer["add_tax_group"].Value);
        builder.AddContent(82, ":");
        builder.CloseElement();
        builder.AddMarkupContent(83, "\r\n\t\t");
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "tax-checkbox");
        builder.OpenElement(86, "label");
        builder.AddAttribute(87, "for", "tax-checkbox");
        builder.AddContent(88, Localizer["composed_group"].Value);
        builder.AddContent(89, ":");
        builder.CloseElement();
        builder.AddMarkupContent(90, "\r\n\t\t\t");
        // As an InputBase component, InputCheckbox needs a cascading EditContext, so this
        // component must sit inside an EditForm. The onclick attribute is not a parameter of
        // InputCheckbox, so it is passed through to the rendered input element.
        builder.OpenComponent<InputCheckbox>(91);
        builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeComposedGroup));
        builder.AddAttribute(93, "Value", IsComposedGroup);
        // Value, ValueChanged and ValueExpression together are the expanded form of a two-way
        // binding to IsComposedGroup. A click therefore both updates the flag here and invokes
        // ChangeComposedGroup through the onclick above.
        builder.AddAttribute(94, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => IsComposedGroup = value));
        builder.AddAttribute(95, "ValueExpression", (Expression<Func<bool>>)(() => IsComposedGroup));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSimpleAddBlock(RenderTreeBuilder builder)
    {
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "add-tax-block");

        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "form-group letter-input-group user-select-form");
        builder.OpenElement(103, "label");
        builder.AddAttribute(104, "for", "letter");
        builder.AddContent(105, Localizer["tax_code"].Value);
        builder.AddContent(106, ":");
        builder.CloseElement();
        builder.AddMarkupContent(107, "\r\n\t\t\t\t\t");
        builder.OpenElement(108, "select");
        builder.AddAttribute(109, "class", "form-control select-item mr-2");
        builder.AddAttribute(110, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CommonCharSelectChange));
        // This placeholder has no value attribute, so if the user picks it again, the change event
        // carries the option's text, the localized word plus ":".
        builder.OpenElement(111, "option");
        builder.AddAttribute(112, "selected");
        builder.AddContent(113, Localizer["select"].Value);
        builder.AddContent(114, ":");
        builder.CloseElement();
        // Only letters from CharCollection that no entry in TaxSymbols uses yet are offered. For
        // example, with CharCollection A, B, C and an entry already using B, the options are the
        // placeholder, A and C. The letter equal to SelectedChar is marked selected so the choice
        // survives a re-render.
        foreach (char group in CharCollection)
        {
            if (TaxSymbols != null && TaxSymbols.Any(k => k.Letter.Equals(group)))
            {
                continue;
            }
            if (SelectedChar.Equals(group))
            {
                builder.OpenElement(115, "option");
                builder.AddAttribute(116, "value", group);
                builder.AddAttribute(117, "selected");
                builder.AddContent(118, group);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(119, "option");
                builder.AddAttribute(120, "value", group);
                builder.AddContent(121, group);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(122, "\r\n\r\n\t\t\t\t");

        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "form-group letter-input-group user-select-form");
        builder.OpenElement(125, "label");
        builder.AddAttribute(126, "for", "letter");
        builder.AddContent(127, Localizer["tax_type"].Value);
        builder.AddContent(128, ":");
        builder.CloseElement();
        builder.AddMarkupContent(129, "\r\n\t\t\t\t\t");
        builder.OpenElement(130, "select");
        builder.AddAttribute(131, "id", "");
        builder.AddAttribute(132, "class", "form-control select-item mr-2");
        builder.AddAttribute(133, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TaxTypeChanged));
        // Composite is left out because composite entries are built only through the composite
        // block. Options follow the order Enum.GetValues returns, carry the numeric enum value,
        // and use the enum member name as the localization key.
        IEnumerable<TaxType> taxTypes = Enum.GetValues(typeof(TaxType)).Cast<TaxType>().Where(w => w != TaxType.Composite);
        // This select has no placeholder, so the first listed type appears selected, but
        // TaxTypeChanged runs only when the user actually changes the choice.
        foreach (TaxType taxType in taxTypes)
        {
            builder.OpenElement(134, "option");
            builder.AddAttribute(135, "value", (int)taxType);
            builder.AddContent(136, Localizer[taxType.ToString()].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(137, "\r\n\r\n\t\t\t\t");

        builder.OpenElement(138, "div");
        builder.AddAttribute(139, "class", "form-group percentage-input-group");
        builder.OpenElement(140, "label");
        builder.AddAttribute(141, "for", "percentage");
        builder.AddContent(142, Localizer["percentage"].Value);
        builder.AddContent(143, ":");
        builder.CloseElement();
        builder.AddMarkupContent(144, "\r\n\t\t\t\t\t");
        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "percent-input");
        // The percentage is an int, so fractional rates cannot be entered here. Binding uses the
        // same expanded Value/ValueChanged/ValueExpression pattern as the checkbox, targeting
        // SelectedTaxes.Percent.
        builder.OpenComponent<InputNumber<int>>(147);
        builder.AddAttribute(148, "id", "add-tax-percentage");
        builder.AddAttribute(149, "class", "form-control");
        builder.AddAttribute(150, "Value", SelectedTaxes.Percent);
        builder.AddAttribute(151, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SelectedTaxes.Percent = value));
        builder.AddAttribute(152, "ValueExpression", (Expression<Func<int>>)(() => SelectedTaxes.Percent));
        builder.CloseComponent();
        builder.AddContent(153, " ");
        builder.AddMarkupContent(154, "<span>%</span>");
        builder.CloseElement();
        builder.AddMarkupContent(155, "\r\n\t\t\t\t\t");
        // Shows any messages the surrounding EditContext holds for SelectedTaxes.Percent, the same
        // field the input above is bound to.
        builder.OpenComponent<ValidationMessage<int>>(156);
        builder.AddAttribute(157, "For", (Expression<Func<int>>)(() => SelectedTaxes.Percent));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(158, "\r\n\t\t\t\t");

        builder.OpenElement(159, "div");
        builder.AddAttribute(160, "class", "actions");
        builder.OpenElement(161, "div");
        builder.AddAttribute(162, "class", "actions_button add_button");
        // The simple and composite blocks share the same AddTaxesGroup handler. Which fields it
        // reads depends on the base class, not on this markup.
        builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTaxesGroup));
        builder.AddContent(164, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The composite form picks a new common letter the same way the simple form does. It then
    /// picks one existing Tax letter and one existing Excise letter to combine under it.
    /// </summary>
    private void RenderCompositeAddBlock(RenderTreeBuilder builder)
    {
        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "add-common-block");
        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "selection-block");
        builder.OpenElement(169, "div");
        builder.AddAttribute(170, "class", "form-group letter-input-group user-select-form");
        builder.OpenElement(171, "label");
        builder.AddAttribute(172, "for", "common-letter");
        builder.AddContent(173, Localizer["common_letter"].Value);
        builder.AddContent(174, ":");
        builder.CloseElement();
        builder.AddMarkupContent(175, "\r\n\t\t\t\t\t\t");
        builder.OpenElement(176, "select");
        builder.AddAttribute(177, "class", "form-control select-item mr-2");
        // Reuses CommonCharSelectChange and SelectedChar from the simple block, so a letter chosen
        // in one mode is still marked when the checkbox switches modes.
        builder.AddAttribute(178, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CommonCharSelectChange));
        builder.OpenElement(179, "option");
        builder.AddAttribute(180, "selected");
        builder.AddContent(181, Localizer["select"].Value);
        builder.AddContent(182, ":");
        builder.CloseElement();
        // The same filter as in the simple block: letters already used by any entry, composite or
        // not, are not offered as the common letter.
        foreach (char group in CharCollection)
        {
            if (TaxSymbols != null && TaxSymbols.Any(k => k.Letter.Equals(group)))
            {
                continue;
            }
            if (SelectedChar.Equals(group))
            {
                builder.OpenElement(183, "option");
                builder.AddAttribute(184, "value", group);
                builder.AddAttribute(185, "selected");
                builder.AddContent(186, group);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(187, "option");
                builder.AddAttribute(188, "value", group);
                builder.AddContent(189, group);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(190, "\r\n\t\t\t\t");
        builder.OpenElement(191, "div");
        builder.AddAttribute(192, "class", "actions");
        builder.OpenElement(193, "div");
        builder.AddAttribute(194, "class", "actions_button add_button");
        builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTaxesGroup));
        builder.AddContent(196, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(197, "div");
        builder.AddAttribute(198, "class", "add-tax-block");
        builder.OpenElement(199, "div");
        builder.AddAttribute(200, "class", "form-group letter-input-group user-select-form");
        builder.OpenElement(201, "label");
        builder.AddAttribute(202, "for", "first-letter");
        builder.AddContent(203, Localizer["tax_code"].Value);
        builder.AddContent(204, ":");
        builder.CloseElement();
        builder.AddMarkupContent(205, "\r\n\t\t\t\t\t");
        builder.OpenElement(206, "select");
        builder.AddAttribute(207, "class", "form-control select-item mr-2");
        builder.AddAttribute(208, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TaxCharSelectChange));
        builder.OpenElement(209, "option");
        builder.AddAttribute(210, "selected");
        builder.AddContent(211, Localizer["select"].Value);
        builder.AddContent(212, ":");
        builder.CloseElement();
        // A null TaxSymbols is treated as empty here, so the lists then hold only the placeholder.
        // Each list leaves out the letter chosen in the
        // other list, so one letter can't fill both slots. For example, with excise letter E
        // chosen, E is left out even if its type were Tax.
        IEnumerable<char> taxLetters = (TaxSymbols ?? Enumerable.Empty<TaxDefinition>())
            .Where(m => m.Type == TaxType.Tax && m.Letter != SelectedMixedSecondChar)
            .Select(s => s.Letter);
        // Unlike the common-letter list, these options never carry a selected attribute. The
        // browser keeps the user's current choice, while the markup marks only the placeholder.
        foreach (char taxLetter in taxLetters)
        {
            builder.OpenElement(213, "option");
            builder.AddAttribute(214, "value", taxLetter);
            builder.AddContent(215, taxLetter);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(216, "\r\n\t\t\t");

        builder.OpenElement(217, "div");
        builder.AddAttribute(218, "class", "add-exise-block");
        builder.OpenElement(219, "div");
        builder.AddAttribute(220, "class", "form-group letter-input-group user-select-form");
        builder.OpenElement(221, "label");
        builder.AddAttribute(222, "for", "second-letter");
        builder.AddContent(223, Localizer["exise_code"].Value);
        builder.AddContent(224, ":");
        builder.CloseElement();
        builder.AddMarkupContent(225, "\r\n\t\t\t\t\t");
        builder.OpenElement(226, "select");
        builder.AddAttribute(227, "class", "form-control select-item mr-2");
        builder.AddAttribute(228, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ExciseCharSelectChange));
        builder.OpenElement(229, "option");
        builder.AddAttribute(230, "selected");
        builder.AddContent(231, Localizer["select"].Value);
        builder.AddContent(232, ":");
        builder.CloseElement();
        // Only entries of type Excise are offered here and only Tax entries in the list above, so
        // entries of any other type can never become part of a composite.
        IEnumerable<char> exciseLetters = (TaxSymbols ?? Enumerable.Empty<TaxDefinition>())
            .Where(s => s.Type == TaxType.Excise && s.Letter != SelectedMixedFirstChar)
            .Select(s => s.Letter);
        // If TaxSymbols has no Excise entry, or its only one is the letter chosen as tax code,
        // this list holds just the placeholder.
        foreach (char exciseLetter in exciseLetters)
        {
            builder.OpenElement(233, "option");
            builder.AddAttribute(234, "value", exciseLetter);
            builder.AddContent(235, exciseLetter);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
