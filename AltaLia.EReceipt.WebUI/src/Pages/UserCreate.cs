/*
 * Renders the Blazor user-creation page by hand with a RenderTreeBuilder, drawing its state and
 * handlers from UserCreateBase. BuildRenderTree shows a Loader until certificates are loaded.
 * After that it renders two panels: a role and certificate picker, and an EditForm bound to
 * CreateUserModel. Both panels stay in the tree, and one of them is hidden by a "-hide" CSS class
 * suffix. Confirm popups are added after the main container. Each helper opens its own region, so
 * it can number its frames from 0 and be called more than once.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Shared.Popups;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// Only users in the ADMIN, SUPPORT or MANAGER roles can reach the /create-user route.
    /// </summary>
    [Authorize(Roles = "ADMIN, SUPPORT, MANAGER")]
    [Route("/create-user")]
    public class UserCreate : UserCreateBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "main-container");
            BuildTitle(builder, 2);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "user-create__container");
            // The loader replaces both panels while Certificates is null. This also keeps
            // AddCertificateOptions from being reached before Certificates is set.
            if (Certificates == null || IsLoading)
            {
                builder.OpenComponent<Loader>(5);
                builder.CloseComponent();
            }
            else
            {
                // Selection is done once a certificate is picked, or once Manager is the chosen
                // role. For example, choosing Cashier with no certificate gives false, so the
                // picker shows and the form is hidden. Choosing Manager gives true without a
                // certificate.
                bool isSelectionDone = IsCertifiacteSelected || (IsRoleSelected && CreateUserModel.Role == RoleType.Manager);

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "creating-user");
                // Both panels are always built. isSelectionDone only switches which one gets the
                // "-hide" class suffix, so form state in the hidden panel stays in the tree.
                BuildRoleAndCertificateSelection(builder, 8, isSelectionDone);
                BuildUserEditForm(builder, 9, isSelectionDone);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The popups are built outside the "main-container" div, as siblings of it.
            BuildPopups(builder, 10);
        }

        private void BuildTitle(RenderTreeBuilder builder, int sequence)
        {
            // The region lets this method number its frames from 0, independent of the caller's
            // numbering. The caller's sequence value only places the region.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "main-title__container");
            builder.OpenElement(2, "h3");
            builder.AddContent(3, Localizer["create_user"].Value);
            builder.CloseElement();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "back-link-block");
            builder.OpenElement(6, "div");
            // Clicking the arrow and "back" text calls NavigateBack from the base class.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateBack));
            builder.AddMarkupContent(8, "<i class=\"icons-arrow_left\"></i> ");
            builder.OpenElement(9, "span");
            builder.AddContent(10, Localizer["back"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the first step: a role dropdown, plus a certificate dropdown that appears only
        /// after Cashier is picked.
        /// </summary>
        private void BuildRoleAndCertificateSelection(RenderTreeBuilder builder, int sequence, bool isSelectionDone)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // Once selection is done, the class becomes
            // "creating-user__selecting-certificate-hide".
            builder.AddAttribute(1, "class", "creating-user__selecting-certificate" + (isSelectionDone ? "-hide" : ""));

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group user-create__input-group certificate-select");
            // AddLabel uses four sequence numbers (4 to 7), so the select continues at 8.
            AddLabel(builder, 4, "certificate_id", "user_role_first");
            builder.OpenElement(8, "select");
            builder.AddAttribute(9, "class", "form-control select-item mr-2");
            // UserRoleSelectedChange receives the chosen option's value, which is the integer form
            // of RoleType set on each option below.
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, UserRoleSelectedChange));
            builder.OpenElement(11, "option");
            // The single-argument AddAttribute adds "selected" as a true boolean attribute. This
            // placeholder is initially chosen and has no value attribute.
            builder.AddAttribute(12, "selected");
            builder.AddContent(13, Localizer["select"].Value);
            builder.AddContent(14, ":");
            builder.CloseElement();
            builder.OpenElement(15, "option");
            // Option values are the numeric enum values, not their names.
            builder.AddAttribute(16, "value", (int)RoleType.Cashier);
            builder.AddContent(17, "Касир");
            builder.CloseElement();
            builder.OpenElement(18, "option");
            builder.AddAttribute(19, "value", (int)RoleType.Manager);
            builder.AddContent(20, "Менеджер");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The certificate picker is added only for a chosen Cashier role. A Manager skips it
            // because isSelectionDone is already true.
            if (IsRoleSelected && CreateUserModel.Role == RoleType.Cashier)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "form-group user-create__input-group certificate-select");
                AddLabel(builder, 23, "certificate_id", "certificate_id_first");
                builder.OpenElement(27, "select");
                builder.AddAttribute(28, "class", "form-control select-item mr-2");
                builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CertificateSelectChange));
                builder.OpenElement(30, "option");
                builder.AddAttribute(31, "selected");
                builder.AddContent(32, Localizer["select"].Value);
                builder.AddContent(33, ":");
                builder.CloseElement();
                // An empty prefix renders options like "Name (SERIAL)".
                AddCertificateOptions(builder, 34, string.Empty);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildUserEditForm(RenderTreeBuilder builder, int sequence, bool isSelectionDone)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // This is the inverse of the picker's class: the form is hidden with the "-hide"
            // suffix until selection is done.
            builder.AddAttribute(1, "class", "creating-user__edit-user-info" + (isSelectionDone ? "" : "-hide"));
            builder.OpenComponent<EditForm>(2);
            builder.AddAttribute(3, "class", "user-select-form");
            // EditForm validates CreateUserModel. It calls HandleUserCreate only when validation
            // passes after the submit button is pressed.
            builder.AddAttribute(4, "Model", CreateUserModel);
            builder.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleUserCreate));
            // The EditContext argument is ignored. The method group BuildEditFormContent is
            // converted to the RenderFragment returned for every context.
            builder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => BuildEditFormContent));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildEditFormContent(RenderTreeBuilder builder)
        {
            // DataAnnotationsValidator attaches attribute-based validation to the EditForm's
            // context. The ValidationMessage components below depend on it.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "user-create__main-info");

            // A Cashier gets a second certificate dropdown inside the form, with "ID: " in each
            // option. It has no placeholder option, so the browser shows whichever option is
            // marked selected or else the first one.
            if (CreateUserModel.Role == RoleType.Cashier)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "form-group user-create__input-group certificate-select");
                AddLabel(builder, 5, "certificate_id", "certificate_id");
                builder.OpenElement(9, "select");
                builder.AddAttribute(10, "class", "form-control select-item mr-2");
                builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CertificateSelectChange));
                AddCertificateOptions(builder, 12, "ID: ");
                builder.CloseElement();
                // The validation message is bound to PrivateKeySerialNumber, the model property
                // matched against each certificate's SerialNumber.
                AddValidationMessage(builder, 13, () => CreateUserModel.PrivateKeySerialNumber);
                builder.CloseElement();
            }

            // Each field passes the current value, a setter, and a property expression.
            // AddInputText turns these into the Value, ValueChanged and ValueExpression parameters
            // of InputText.
            AddTextField(builder, 15, "username", "user_name", "username",
                CreateUserModel.UserName, value => CreateUserModel.UserName = value, () => CreateUserModel.UserName);
            AddTextField(builder, 16, "firstname", "first_name", "firstname",
                CreateUserModel.FirstName, value => CreateUserModel.FirstName = value, () => CreateUserModel.FirstName);
            AddTextField(builder, 17, "lastname", "last_name", "lastname",
                CreateUserModel.LastName, value => CreateUserModel.LastName = value, () => CreateUserModel.LastName);
            // IsShowingPassword picks the input type and icon. ShowPassword is the click handler,
            // presumably flipping that flag in the base class.
            AddPasswordField(builder, 18, "password", "password", "password", IsShowingPassword, ShowPassword,
                CreateUserModel.Password, value => CreateUserModel.Password = value, () => CreateUserModel.Password);
            AddPasswordField(builder, 19, "confirmpassword", "confirm_password", "confirm-password", IsShowingConfirmPassword, ShowConfirmPassword,
                CreateUserModel.ConfirmPassword, value => CreateUserModel.ConfirmPassword = value, () => CreateUserModel.ConfirmPassword);

            // The fields from here on, TIN name and default fiscal number, are shown only to
            // cashiers.
            if (CreateUserModel.Role == RoleType.Cashier)
            {
                AddTextField(builder, 20, "confirmpassword", "tin_name", "tinname",
                    CreateUserModel.TinName, value => CreateUserModel.TinName = value, () => CreateUserModel.TinName);

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "form-group user-create__input-group certificate-select");
                AddLabel(builder, 23, "confirmpassword", "default_fiscal_number");
                builder.OpenElement(27, "select");
                builder.AddAttribute(28, "class", "form-control select-item mr-2");
                builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, DefaultFiscalNumberSelectChange));
                // This leading option has no value attribute and no selected flag. It is the
                // fallback the browser shows when no fiscal number matches.
                builder.OpenElement(30, "option");
                builder.AddContent(31, Localizer["default_fiscal_number"].Value);
                builder.AddContent(32, ":");
                builder.CloseElement();
                // A null BusinessUnitInformation leaves only the leading option.
                if (CreateUserModel.BusinessUnitInformation != null)
                {
                    foreach (var businessUnit in CreateUserModel.BusinessUnitInformation)
                    {
                        if (businessUnit.PrroInfos.Any())
                        {
                            // Every fiscal number from every business unit is flattened into one
                            // list. The same sequence numbers 33 to 36 repeat for each option, and
                            // with no keys set, Blazor matches these options to earlier ones by
                            // position.
                            foreach (var prroUnit in businessUnit.PrroInfos)
                            {
                                builder.OpenElement(33, "option");
                                builder.AddAttribute(34, "value", prroUnit.FiscalNumber);
                                // The option matching the model's DefaultFiscalNumber is
                                // pre-selected.
                                if (CreateUserModel.DefaultFiscalNumber == prroUnit.FiscalNumber)
                                {
                                    builder.AddAttribute(35, "selected");
                                }
                                builder.AddContent(36, prroUnit.FiscalNumber);
                                builder.CloseElement();
                            }
                        }
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // This closes the "user-create__main-info" div opened before the certificate block.
            builder.CloseElement();

            if (CreateUserModel.Role == RoleType.Cashier)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "user-create__taxes-info");
                // TaxGroup receives the model's TaxSymbols. It reports problems through
                // IncorrectTaxGroupError.
                builder.OpenComponent<TaxGroup>(39);
                builder.AddAttribute(40, "TaxSymbols", CreateUserModel.TaxSymbols);
                builder.AddAttribute(41, "ErrorMessage", EventCallback.Factory.Create(this, IncorrectTaxGroupError));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "user-create__error-message error-message");
            // ErrorMessage is rendered as text content, so any markup in it is escaped.
            builder.AddContent(44, ErrorMessage);
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "user-create__actions actions");
            builder.OpenElement(47, "button");
            // A submit button inside the EditForm starts validation. OnValidSubmit then runs
            // HandleUserCreate only if the model is valid.
            builder.AddAttribute(48, "type", "submit");
            builder.AddAttribute(49, "class", "actions_button create_button");
            builder.AddContent(50, Localizer["create_user"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildPopups(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            // The two popups depend on opposite values of IsNoBusinessUnitInformation, so at most
            // one of them is in the tree at a time.
            if (IsNeedToAcceptCertificateData && !IsNoBusinessUnitInformation)
            {
                builder.OpenComponent<Confirm>(0);
                // These strings are passed to Confirm unchanged, not run through Localizer like
                // the labels on this page.
                builder.AddAttribute(1, "Title", "importing_certificate_data");
                builder.AddAttribute(2, "Question", "import_user_data_from_certificate");
                builder.AddAttribute(3, "CancelationAnswer", "enter_manually");
                builder.AddAttribute(4, "ConfirmationAnswer", "yes_import");
                builder.AddAttribute(5, "ConfirmationStyleClass", "success");
                // UserRequest receives the bool answer from the import prompt. ClosePopup handles
                // a dismissal.
                builder.AddAttribute(6, "UserRequest", EventCallback.Factory.Create<bool>(this, UserRequest));
                builder.AddAttribute(7, "ClosePopup", EventCallback.Factory.Create(this, ClosePopup));
                builder.CloseComponent();
            }

            // When a selected certificate has no business-unit information, this warning is shown.
            // Dismissing it navigates back instead of just closing.
            if (IsCertifiacteSelected == true && IsNoBusinessUnitInformation)
            {
                builder.OpenComponent<Confirm>(8);
                builder.AddAttribute(9, "Title", "warning");
                builder.AddAttribute(10, "Question", "no_business_unit_information");
                builder.AddAttribute(11, "ConfirmationStyleClass", "primary");
                builder.AddAttribute(12, "ConfirmationAnswer", "yes_back");
                builder.AddAttribute(13, "CancelationStyleClass", "danger");
                // The answer to the no-business-unit warning goes to
                // NoBusinesUnitUserCreateRequest.
                builder.AddAttribute(14, "UserRequest", EventCallback.Factory.Create<bool>(this, NoBusinesUnitUserCreateRequest));
                builder.AddAttribute(15, "ClosePopup", EventCallback.Factory.Create(this, NavigateBack));
                builder.CloseComponent();
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// Certificates is dereferenced without a null check. Both call sites are reachable only
        /// after BuildRenderTree has confirmed it is non-null.
        /// </summary>
        private void AddCertificateOptions(RenderTreeBuilder builder, int sequence, string serialNumberPrefix)
        {
            builder.OpenRegion(sequence);
            foreach (var certificate in Certificates)
            {
                builder.OpenElement(0, "option");
                builder.AddAttribute(1, "value", certificate.SerialNumber);
                // The certificate whose serial matches PrivateKeySerialNumber gets the selected
                // flag, so a re-render keeps the current choice.
                if (CreateUserModel.PrivateKeySerialNumber == certificate.SerialNumber)
                {
                    builder.AddAttribute(2, "selected");
                }
                builder.AddContent(3, certificate.CertificateUserFullName);
                // With prefix "ID: " and serial 123, the text becomes "Name (ID: 123)". With an
                // empty prefix it is "Name (123)".
                builder.AddContent(4, " (" + serialNumberPrefix);
                builder.AddContent(5, certificate.SerialNumber);
                builder.AddContent(6, ")");
                builder.CloseElement();
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// AddLabel opens no region and uses sequence through sequence+3 in the caller's numbering.
        /// Callers therefore leave a gap of four before their next frame.
        /// </summary>
        private void AddLabel(RenderTreeBuilder builder, int sequence, string forId, string textKey)
        {
            builder.OpenElement(sequence, "label");
            builder.AddAttribute(sequence + 1, "for", forId);
            // The label text is looked up in Localizer by textKey and followed by a colon.
            builder.AddContent(sequence + 2, Localizer[textKey].Value);
            builder.AddContent(sequence + 3, ":");
            builder.CloseElement();
        }

        /// <summary>
        /// This builds one form group: a label, an InputText, and its validation message, inside
        /// its own region. Repeated calls can therefore reuse frame numbers 0 to 8.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string labelFor, string labelKey, string inputId,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group user-create__input-group");
            AddLabel(builder, 2, labelFor, labelKey);
            // A null type adds no type attribute, so InputText keeps its default.
            AddInputText(builder, 6, inputId, null, value, setValue, valueExpression);
            AddValidationMessage(builder, 7, valueExpression);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// This is the password variant: the input sits in a "password-input" wrapper with an eye
        /// icon that toggles visibility through toggleShowing.
        /// </summary>
        private void AddPasswordField(RenderTreeBuilder builder, int sequence, string labelFor, string labelKey, string inputId,
            bool isShowing, Action toggleShowing, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group user-create__input-group");
            AddLabel(builder, 2, labelFor, labelKey);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "password-input");
            // While isShowing is true, the field is rendered as plain text so the password is
            // visible.
            AddInputText(builder, 8, inputId, isShowing ? "text" : "password", value, setValue, valueExpression);
            builder.OpenElement(9, "i");
            builder.AddAttribute(10, "class", isShowing ? "icons-eye-blocked" : "icons-eye");
            // The EventCallback is created with this page as receiver, so the page re-renders
            // after toggleShowing runs.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleShowing));
            builder.CloseElement();
            builder.CloseElement();
            AddValidationMessage(builder, 12, valueExpression);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddInputText(RenderTreeBuilder builder, int sequence, string id, string type,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputText>(0);
            builder.AddAttribute(1, "id", id);
            builder.AddAttribute(2, "class", "form-control");
            if (type != null)
            {
                builder.AddAttribute(3, "type", type);
            }
            builder.AddAttribute(4, "Value", value);
            // The setter is wrapped in an EventCallback on this page. After each value change the
            // model is updated and the page re-renders.
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(6, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// AddValidationMessage opens no region and uses sequence and sequence+1 in the caller's
        /// numbering. The expression must refer to the same property given to the matching input's
        /// ValueExpression.
        /// </summary>
        private static void AddValidationMessage(RenderTreeBuilder builder, int sequence, Expression<Func<string>> forExpression)
        {
            builder.OpenComponent<ValidationMessage<string>>(sequence);
            builder.AddAttribute(sequence + 1, "For", forExpression);
            builder.CloseComponent();
        }
    }
}
