/*
 * Renders a two-step cashier registration page as hand-written render-tree code. While
 * Certificates is null, only a loader is shown. Next comes an EditForm over CreateCashierForm for
 * the header data (certificate, email, region, department and document numbering), which submits
 * to OnHeaderFilled. Once IsHeaderFilled is true, a second EditForm collects signer data and the
 * cashier table, and submits to SubmitCashierForm. Helper methods build labelled field groups,
 * bound inputs with validation messages and enum option lists, each inside its own region. Two
 * popups render beside the form when their flags are set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.Prro.Dto;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Core.Settings;
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Shared.Popups;
using Microsoft.AspNetCore.Authorization;

namespace AltaLia.EReceipt.WebUI.Pages;

[SuppressMessage("Usage", "BL0007:Component parameters should be auto properties", Justification = "<Pending>")]
[Authorize]
public class CreateCashier : CreateCashierBase
{
    /// <summary>
    /// These CSS class strings are shared by the helpers below. Changing one restyles every field
    /// group, input or select of that kind.
    /// </summary>
    private const string FieldGroupClass = "form-group user-update__input-group";
    private const string SelectGroupClass = "form-group user-update__input-group certificate-select";
    private const string RowGroupClass = "row-group";
    private const string InputClass = "form-control";
    private const string SelectClass = "form-control select-item mr-2";

    /// <summary>
    /// Top-level sequence numbers are fixed per source position, and Blazor's diff uses them to
    /// match frames between renders. Every branch therefore keeps its own distinct numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "main-container");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "main-title__container");
        builder.OpenElement(4, "h3");
        builder.AddContent(5, Localize("register-cashier-form"));
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "back-link-block");
        builder.OpenElement(8, "div");
        // The click handler sits on the wrapping div. It navigates to the root without forcing a
        // full page load and without replacing the history entry.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/", false, false)));
        builder.AddMarkupContent(10, "<i class=\"icons-arrow_left\"></i>\n");
        builder.OpenElement(11, "span");
        builder.AddContent(12, Localize("back"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "user-update__container");
        // Only a null Certificates means loading. An empty but non-null list goes straight to the
        // header form, which then has a certificate select with no options.
        if (Certificates == null)
        {
            builder.OpenComponent<Loader>(15);
            builder.CloseComponent();
        }
        else if (!IsHeaderFilled)
        {
            // The header form and the cashier form use different region sequence numbers (16 and
            // 17). When IsHeaderFilled flips, the diff therefore replaces the EditForm instead of
            // reusing it, and the second step gets a fresh EditContext and validation state.
            AddCashierEditForm(builder, 16, EventCallback.Factory.Create<EditContext>(this, OnHeaderFilled), BuildHeaderFields);
        }
        else
        {
            AddCashierEditForm(builder, 17, EventCallback.Factory.Create<EditContext>(this, SubmitCashierForm), BuildCashierFields);
        }
        builder.CloseElement();

        builder.CloseElement();

        // Both popups render after the main container, outside the EditForm markup. Either can be
        // present alongside whichever form step is current.
        if (IsNeedToAddCashier)
        {
            builder.OpenComponent<AddCashierPopup>(18);
            builder.AddAttribute(19, "ClosePopup", EventCallback.Factory.Create(this, Close));
            builder.AddAttribute(20, "AddCashier", EventCallback.Factory.Create<CashierModel>(this, ConfirmAddCashier));
            builder.CloseComponent();
        }

        if (IsNeedToShowImportInformationPopup)
        {
            // The title, question and answer strings are passed as keys, not run through Localize
            // here. The Confirm component reports its outcome to UserRequest as a bool.
            builder.OpenComponent<Confirm>(21);
            builder.AddAttribute(22, "Title", "importing_certificate_data");
            builder.AddAttribute(23, "Question", "import_user_data_from_certificate");
            builder.AddAttribute(24, "CancelationAnswer", "enter_manually");
            builder.AddAttribute(25, "ConfirmationAnswer", "yes_import");
            builder.AddAttribute(26, "ConfirmationStyleClass", "success");
            builder.AddAttribute(27, "UserRequest", EventCallback.Factory.Create<bool>(this, UserRequest));
            builder.AddAttribute(28, "ClosePopup", EventCallback.Factory.Create(this, Close));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The certificate and email fields always show. The region select, the numbering row and the
    /// state/period row appear only once CreateCashierForm.SerialNumber is non-null. The department
    /// select additionally needs SelectedRegion, so choosing a certificate and then a region
    /// reveals the form step by step. Sequence numbers start at 0 because AddContent with a
    /// RenderFragment wraps it in its own region.
    /// </summary>
    private void BuildHeaderFields(RenderTreeBuilder builder)
    {
        AddFieldGroup(builder, 0, SelectGroupClass, "certificate_id", BuildCertificateSelect);
        AddFieldGroup(builder, 1, FieldGroupClass, "Email",
            Input<InputText, string>(InputClass, CreateCashierForm.SenderEmail, value => CreateCashierForm.SenderEmail = value, () => CreateCashierForm.SenderEmail));

        if (CreateCashierForm.SerialNumber is not null)
        {
            AddFieldGroup(builder, 2, SelectGroupClass, "Область", BuildRegionSelect);
            if (SelectedRegion is not null)
            {
                AddFieldGroup(builder, 3, SelectGroupClass, "Відділення", BuildDepartmentSelect);
            }

            // Each row-group div places two field groups side by side.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", RowGroupClass);
            AddFieldGroup(builder, 6, FieldGroupClass, "НОМЕР НОВОГО ЗВІТНОГО ДОКУМЕНТА",
                Input<InputNumber<int>, int>(InputClass, CreateCashierForm.DocumentNumberInPeriod, value => CreateCashierForm.DocumentNumberInPeriod = value, () => CreateCashierForm.DocumentNumberInPeriod));
            AddFieldGroup(builder, 7, FieldGroupClass, "НОМЕР ОДНОТИПНОГО ДОКУМЕНТА",
                Input<InputNumber<int>, int>(InputClass, CreateCashierForm.DocumentCNT, value => CreateCashierForm.DocumentCNT = value, () => CreateCashierForm.DocumentCNT));
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", RowGroupClass);
            // EnumOptions supplies one option per DocumentStan member. InputSelect converts the
            // chosen option string back into the enum and writes it through the setter.
            AddFieldGroup(builder, 10, SelectGroupClass, "Стан документа",
                Input<InputSelect<DocumentStan>, DocumentStan>(SelectClass, CreateCashierForm.DocumentStan, value => CreateCashierForm.DocumentStan = value, () => CreateCashierForm.DocumentStan, EnumOptions<DocumentStan>()));
            AddFieldGroup(builder, 11, SelectGroupClass, "Період",
                Input<InputSelect<PeriodType>, PeriodType>(SelectClass, CreateCashierForm.PeriodType, value => CreateCashierForm.PeriodType = value, () => CreateCashierForm.PeriodType, EnumOptions<PeriodType>()));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Uses a raw select rather than InputSelect, so the choice reaches the model only through
    /// OnCertificateSelectedChanged. Options follow the order of Certificates. The option whose
    /// SerialNumber equals CreateCashierForm.SerialNumber is marked selected, which keeps the
    /// displayed choice in step with the model after rerenders. If no serial matches, the browser
    /// displays the first option while the model value stays unchanged until the user changes the
    /// selection.
    /// </summary>
    private void BuildCertificateSelect(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", SelectClass);
        builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCertificateSelectedChanged));
        foreach (CertificateViewModel certificate in Certificates)
        {
            builder.OpenElement(3, "option");
            builder.AddAttribute(4, "value", certificate.SerialNumber);
            builder.AddAttribute(5, "selected", CreateCashierForm.SerialNumber == certificate.SerialNumber);
            builder.AddContent(6, $"{certificate.CertificateUserFullName} (ID: {certificate.SerialNumber})");
            builder.CloseElement();
        }
        builder.CloseElement();
        // The message is keyed on SerialNumber, so DataAnnotationsValidator errors for that
        // property appear under the select.
        AddValidation(builder, 7, () => CreateCashierForm.SerialNumber);
    }

    private void BuildRegionSelect(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", SelectClass);
        builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRegionSelectedChanged));
        // The placeholder option comes first and has no value attribute, so the select starts on
        // it. Picking a real region fires onchange with that region's Code.
        builder.OpenElement(3, "option");
        builder.AddContent(4, Localize("Виберіть область"));
        builder.CloseElement();
        foreach (Region region in Regions)
        {
            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value", region.Code);
            builder.AddContent(7, region.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        AddValidation(builder, 8, () => CreateCashierForm.RegionCode);
    }

    private void BuildDepartmentSelect(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", SelectClass);
        builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDepartmentSelectedChanged));
        builder.OpenElement(3, "option");
        builder.AddContent(4, Localize("Виберіть відділення"));
        builder.CloseElement();
        // SelectedRegion is non-null here because BuildHeaderFields renders this select only after
        // checking it.
        foreach (Department department in SelectedRegion.Departments)
        {
            builder.OpenElement(5, "option");
            // The option value is the department's DistrictCode, and validation messages for
            // CreateCashierForm.DistrictCode are shown below the select.
            builder.AddAttribute(6, "value", department.DistrictCode);
            builder.AddContent(7, department.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        AddValidation(builder, 8, () => CreateCashierForm.DistrictCode);
    }

    /// <summary>
    /// The second step shows document number and date, company, tax and signer fields, then the
    /// cashiers collected so far and a button that opens the add-cashier popup.
    /// </summary>
    private void BuildCashierFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", RowGroupClass);
        AddFieldGroup(builder, 2, SelectGroupClass, "№ документа",
            Input<InputNumber<int>, int>(InputClass, CreateCashierForm.DocumentNumber, value => CreateCashierForm.DocumentNumber = value, () => CreateCashierForm.DocumentNumber));
        AddFieldGroup(builder, 3, SelectGroupClass, "Дата створення",
            Input<InputDate<DateTime>, DateTime>(InputClass, CreateCashierForm.CreatedDate, value => CreateCashierForm.CreatedDate = value, () => CreateCashierForm.CreatedDate));
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", RowGroupClass);
        AddFieldGroup(builder, 6, SelectGroupClass, "Найменування(прізвище ім'я по батькові)",
            Input<InputText, string>(InputClass, CreateCashierForm.CompanyName, value => CreateCashierForm.CompanyName = value, () => CreateCashierForm.CompanyName));
        AddFieldGroup(builder, 7, SelectGroupClass, "Податковий номер",
            Input<InputText, string>(InputClass, CreateCashierForm.TaxNumber, value => CreateCashierForm.TaxNumber = value, () => CreateCashierForm.TaxNumber));
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", RowGroupClass);
        AddFieldGroup(builder, 10, SelectGroupClass, "Прізвище ім'я по батькові підписанта",
            Input<InputText, string>(InputClass, CreateCashierForm.SignerName, value => CreateCashierForm.SignerName = value, () => CreateCashierForm.SignerName));
        AddFieldGroup(builder, 11, SelectGroupClass, "Податковий номер підписанта",
            Input<InputText, string>(InputClass, CreateCashierForm.TaxNumberFooter, value => CreateCashierForm.TaxNumberFooter = value, () => CreateCashierForm.TaxNumberFooter));
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", RowGroupClass);
        AddFieldGroup(builder, 14, SelectGroupClass, "Юридична/Фізична особа підписант",
            Input<InputSelect<SignerType>, SignerType>(SelectClass, CreateCashierForm.SignerType, value => CreateCashierForm.SignerType = value, () => CreateCashierForm.SignerType, EnumOptions<SignerType>()));
        AddFieldGroup(builder, 15, SelectGroupClass, "Дата підпису",
            Input<InputDate<DateTime>, DateTime>(InputClass, CreateCashierForm.SigningDate, value => CreateCashierForm.SigningDate = value, () => CreateCashierForm.SigningDate));
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "table-container__table-block table-hover");
        // The table is left out entirely while CashierModels is empty; only the add button
        // remains.
        if (CreateCashierForm.CashierModels.Any())
        {
            builder.OpenElement(18, "table");
            builder.AddAttribute(19, "class", "table");
            builder.AddMarkupContent(20, "<thead><tr><th>Податковий номер платника</th><th>Прізвище ім'я по батькові</th><th>Ідентифікаційний номер сертифікату підпису</th><th>Роль</th></tr></thead>");
            builder.OpenElement(21, "tbody");
            foreach (CashierModel cashier in CreateCashierForm.CashierModels)
            {
                builder.OpenElement(22, "tr");
                builder.OpenElement(23, "th");
                builder.AddContent(24, cashier.ResponsiblePersonTaxNumber);
                builder.CloseElement();
                builder.OpenElement(25, "th");
                builder.AddContent(26, cashier.ResponsiblePersonName);
                builder.CloseElement();
                builder.OpenElement(27, "th");
                builder.AddContent(28, cashier.ResponsiblePersonPrivateKeyIdentifier);
                builder.CloseElement();
                builder.OpenElement(29, "th");
                // The role enum's name is used as a localization key, the same way EnumOptions
                // localizes option labels.
                builder.AddContent(30, Localize(cashier.ResponsiblePersonRole.ToString()));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "user-update__actions actions");
        builder.OpenElement(33, "button");
        // Setting type=button keeps this click from submitting the enclosing EditForm. It only
        // runs ShowAddCashierPopup.
        builder.AddAttribute(34, "type", "button");
        builder.AddAttribute(35, "class", "actions_button create_button");
        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddCashierPopup));
        builder.AddContent(37, Localize("Додати інформацію про касира"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the given fields in an EditForm over CreateCashierForm, followed by an empty error
    /// block and a submit button. A DataAnnotationsValidator is included, so onValidSubmit runs
    /// only when data-annotation validation passes. The caller's sequence opens a region, so the
    /// fixed inner numbers 0–4 cannot clash with the page's numbering.
    /// </summary>
    private void AddCashierEditForm(RenderTreeBuilder builder, int sequence, EventCallback<EditContext> onValidSubmit, RenderFragment fields)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<EditForm>(0);
        builder.AddAttribute(1, "class", "user-select-form");
        builder.AddAttribute(2, "Model", CreateCashierForm);
        builder.AddAttribute(3, "OnValidSubmit", onValidSubmit);
        // The EditContext passed to ChildContent is not used. The fields fragment binds to
        // CreateCashierForm directly through its own expressions.
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(0);
            formBuilder.CloseComponent();
            formBuilder.OpenElement(1, "div");
            formBuilder.AddAttribute(2, "class", "user-update__main-info documents");
            formBuilder.AddContent(3, fields);
            formBuilder.CloseElement();
            formBuilder.OpenElement(4, "div");
            formBuilder.AddAttribute(5, "class", "user-update__error-message error-message");
            formBuilder.AddContent(6, string.Empty);
            formBuilder.CloseElement();
            formBuilder.OpenElement(7, "div");
            formBuilder.AddAttribute(8, "class", "user-update__actions actions");
            formBuilder.OpenElement(9, "button");
            formBuilder.AddAttribute(10, "type", "submit");
            formBuilder.AddAttribute(11, "class", "actions_button create_button");
            formBuilder.AddContent(12, Localize("Продовжити"));
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a div with the group class, a label holding the localized labelKey text followed by
    /// a colon, and then the control fragment. The region keeps the inner numbers local to each
    /// call.
    /// </summary>
    private void AddFieldGroup(RenderTreeBuilder builder, int sequence, string groupClass, string labelKey, RenderFragment control)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", groupClass);
        builder.OpenElement(2, "label");
        builder.AddContent(3, Localize(labelKey));
        builder.AddContent(4, ":");
        builder.CloseElement();
        builder.AddContent(5, control);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Returns a fragment that renders TInput with the Value, ValueChanged and ValueExpression
    /// parameters that InputBase needs. Value is captured when the fragment is built, ValueChanged
    /// writes back through setValue, and field identifies the model property both for the
    /// EditContext and for the ValidationMessage added after the input. For example,
    /// Input&lt;InputNumber&lt;int&gt;, int&gt;(InputClass, form.DocumentCNT, v =&gt;
    /// form.DocumentCNT = v, () =&gt; form.DocumentCNT) renders a number box that stores each
    /// change in DocumentCNT.
    /// </summary>
    private RenderFragment Input<TInput, TValue>(string cssClass, TValue value, Action<TValue> setValue, Expression<Func<TValue>> field, RenderFragment options = null)
        where TInput : InputBase<TValue>
        => builder =>
        {
            builder.OpenComponent<TInput>(0);
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddAttribute(4, "ValueExpression", field);
            // Only select inputs are given options. Other inputs get no ChildContent.
            if (options != null)
            {
                builder.AddAttribute(5, "ChildContent", options);
            }
            builder.CloseComponent();
            AddValidation(builder, 6, field);
        };

    /// <summary>
    /// Builds one option per member of TEnum, in the order Enum.GetValues returns them, which is
    /// sorted by underlying value.
    /// </summary>
    private RenderFragment EnumOptions<TEnum>() where TEnum : struct, Enum
        => builder =>
        {
            foreach (object option in Enum.GetValues(typeof(TEnum)))
            {
                builder.OpenElement(0, "option");
                // The boxed enum is rendered as its member name. That name is the string
                // InputSelect parses back into the enum.
                builder.AddAttribute(1, "value", option);
                builder.AddContent(2, Localize(option.ToString() ?? string.Empty));
                builder.CloseElement();
            }
        };

    /// <summary>
    /// Being generic over TValue makes ValidationMessage&lt;TValue&gt; match the type of the field
    /// expression it is given.
    /// </summary>
    private static void AddValidation<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ValidationMessage<TValue>>(0);
        builder.AddAttribute(1, "For", field);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The cast selects the non-generic indexer, and the resulting LocalizedString's Value is the
    /// text placed in the markup.
    /// </summary>
    private string Localize(string key) => ((IStringLocalizer)Localizer)[key].Value;
}
