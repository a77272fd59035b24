/*
 * Builds the certificate-import screen as a hand-written Blazor render tree, choosing every
 * element from state flags and data that the base class holds. The base class also owns the event
 * handlers, so each user action goes to a base method, that method changes the flags, and the next
 * render reflects them. Before validation the screen shows a header, one tab per private key type,
 * a CMP select, the file or hardware-key inputs for the active tab, and a password form drawn by
 * RenderPasswordForm. After validation in personal mode it shows a BusinessUnitInformation
 * component instead, and IsCompany switches a popup variant throughout.
 */
using BlazorInputFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Dto.Enums;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace AltaLia.EReceipt.WebUI.Shared
{
    /// <summary>
    /// Only draws markup. Every flag, collection and handler it reads is inherited from
    /// AddCertificateBase, so any state change happens there and reaches the page only through a
    /// re-render.
    /// </summary>
    public class AddCertificate : AddCertificateBase
    {
        /// <summary>
        /// Rebuilds the whole tree from the current flags on each render. Each literal sequence
        /// number marks one fixed source position, which lets the renderer's diff match frames
        /// across renders. Reusing a number for a different element, or giving one element
        /// different numbers, makes the diff pair the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "adding-certificate__container");

            builder.OpenElement(2, "div");
            // When IsCompany is false the class still ends with a trailing space, as in
            // "main-title__container ".
            builder.AddAttribute(3, "class", "main-title__container " + (IsCompany ? "popup" : ""));
            // In company mode the title appears only until the certificate is validated; in
            // personal mode the "adding_certificate" title always appears.
            if (IsCompany)
            {
                if (!IsCertificateValidated)
                {
                    builder.OpenElement(4, "h3");
                    builder.AddContent(5, Localizer["import_company"].Value);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(6, "h3");
                builder.AddContent(7, Localizer["adding_certificate"].Value);
                builder.CloseElement();
            }

            // A Clear link replaces the Back link once a CMP is selected or a key file is
            // imported, and only before validation and outside company mode. When that condition
            // holds but IsCertificateCreated is true, neither link is rendered, because the else
            // branch is skipped.
            if ((IsCmpSelected || IsKeyFileImported) && !IsCertificateValidated && !IsCompany)
            {
                if (!IsCertificateCreated)
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "back-link-block");
                    builder.OpenElement(10, "div");
                    // ClearData is the base-class handler that the Clear link calls.
                    builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearData));
                    builder.OpenElement(12, "span");
                    builder.AddContent(13, Localizer["clear"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (!IsCompany)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "back-link-block");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                builder.AddMarkupContent(18, "<i class=\"icons-arrow_left\"></i>\r\n                    ");
                builder.OpenElement(19, "span");
                builder.AddContent(20, Localizer["back"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the title container opened as the second div.
            builder.CloseElement();

            // The whole import UI exists only until validation succeeds; afterwards the else
            // branch takes over, and only outside company mode.
            if (!IsCertificateValidated)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", IsCompany ? "adding-company-container" : "");

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tabs-header");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tabs-items");
                // Enum.GetValues yields the members ordered by their underlying values, so the tab
                // order follows those values. Every member gets a tab.
                foreach (PrivateKeyType keyType in Enum.GetValues(typeof(PrivateKeyType)))
                {
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "action-title " + (IsTabActive(keyType) ? "active" : ""));
                    // A foreach variable is fresh on each iteration, so each tab's handler activates
                    // its own key type.
                    builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => SetTabActive(keyType))));
                    // The enum member's name doubles as its localization key.
                    builder.AddContent(30, Localizer[keyType.ToString()].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(31, "\r\n            ");

                // All three flags must be true. When they are, the import panel's class becomes
                // "adding-certificate__prro-hide" and the success panel further down loses its
                // "-hide" suffix, so the two panels swap visibility.
                var isCertificateReady = IsCmpSelected && IsKeyFileImported && IsCertificateCreated;

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "adding-certificate");

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "adding-certificate__prro" + (isCertificateReady ? "-hide" : "") + " " + (IsCompany ? "company" : ""));

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "import__container");
                builder.OpenElement(38, "form");
                builder.AddAttribute(39, "class", "user-select-form certificate-cmp");
                builder.OpenElement(40, "select");
                builder.AddAttribute(41, "class", "form-control custom-scroll");
                // RequestCmpChange receives the chosen option's value: either the "choose_cmp"
                // placeholder or an issuer name taken from CmpInfos.
                builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, RequestCmpChange));
                // The two placeholder variants differ only in the "selected" CSS class, which is
                // present only while no CMP name is current.
                if (CurrentCmpInfoName == null)
                {
                    builder.OpenElement(43, "option");
                    builder.AddAttribute(44, "class", "selected");
                    builder.AddAttribute(45, "value", "choose_cmp");
                    builder.AddAttribute(46, "id", "0-choose_cmp");
                    builder.AddAttribute(47, "selected");
                    builder.AddContent(48, Localizer["choose_cmp"].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(49, "option");
                    builder.AddAttribute(50, "value", "choose_cmp");
                    builder.AddAttribute(51, "id", "0-choose_cmp");
                    builder.AddAttribute(52, "selected");
                    builder.AddContent(53, Localizer["choose_cmp"].Value);
                    builder.CloseElement();
                }
                foreach (CASettings caSettings in CmpInfos)
                {
                    // The first issuer CN serves as the option value, the id suffix and the
                    // localization key. Each CASettings must have at least one CN, because First
                    // throws on an empty sequence.
                    var issuer = caSettings.IssuerCNs.First();
                    if (CurrentCmpInfoName == issuer)
                    {
                        builder.OpenElement(54, "option");
                        builder.AddAttribute(55, "class", "selected");
                        builder.AddAttribute(56, "value", issuer);
                        // The id joins the settings index and the issuer. For Index 3 and issuer X
                        // it becomes "3-X".
                        builder.AddAttribute(57, "id", $"{caSettings.Index}-{issuer}");
                        builder.AddAttribute(58, "selected");
                        builder.AddContent(59, Localizer[issuer].Value);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(60, "option");
                        builder.AddAttribute(61, "value", issuer);
                        builder.AddAttribute(62, "id", $"{caSettings.Index}-{issuer}");
                        builder.AddContent(63, Localizer[issuer].Value);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
                if (!IsCompany)
                {
                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "import-file__label-container");
                    builder.OpenElement(66, "div");
                    // Shows a spinner while the CMP is importing and a success icon once one is
                    // selected; both classes can appear together if both flags are set.
                    builder.AddAttribute(67, "class", "button-label-text " + (IsCmpImporting ? "icons-spinner" : "") + " " + (IsCmpSelected ? "icons-success" : ""));
                    // The two label states use different sequence numbers, so switching between
                    // them replaces the div rather than updating it in place.
                    builder.OpenElement(IsCmpSelected ? 68 : 70, "div");
                    builder.AddContent(IsCmpSelected ? 69 : 71, Localizer[IsCmpSelected ? "cmp_selected" : "cmp_info"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The certificate-file input appears only after a CMP is chosen, and only when
                // IsExistCmpAddress is false.
                if (IsCmpSelected && !IsExistCmpAddress)
                {
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "import__container");
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "import-file__button " + (IsCertificateImported ? "active" : ""));
                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class", "icons-key");
                    builder.OpenElement(78, "span");
                    builder.AddContent(79, Localizer["add_cert_file"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(80, "\r\n                                ");
                    builder.OpenElement(81, "div");
                    builder.AddAttribute(82, "class", "input-file-container");
                    builder.OpenComponent<BlazorInputFile.InputFile>(83);
                    // ImportCertificateFile receives the array of files chosen in the InputFile
                    // component.
                    builder.AddAttribute(84, "OnChange", EventCallback.Factory.Create<IFileListEntry[]>(this, new Action<IFileListEntry[]>(ImportCertificateFile)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    if (!IsCompany)
                    {
                        builder.OpenElement(85, "div");
                        builder.AddAttribute(86, "class", "import-file__label-container");
                        builder.OpenElement(87, "div");
                        builder.AddAttribute(88, "class", "button-label-text " + (IsCertificateImporting ? "icons-spinner" : "") + " " + (IsCertificateImported && !IsCompany ? "icons-success" : ""));
                        // The status text follows a priority order: importing first, then
                        // imported, then the neutral hint.
                        if (IsCertificateImporting)
                        {
                            builder.OpenElement(89, "div");
                            builder.AddContent(90, Localizer["importing_cert_file"].Value);
                            builder.CloseElement();
                        }
                        else if (IsCertificateImported)
                        {
                            builder.OpenElement(91, "div");
                            builder.AddContent(92, Localizer["cert_imported_successfully"].Value);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(93, "div");
                            builder.AddContent(94, Localizer["cert_file_info"].Value);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // The key-file input belongs to the File tab only. Its status block follows the
                // same three-way priority as the certificate file.
                if (SelectedPrivateKeyType == PrivateKeyType.File)
                {
                    builder.OpenElement(95, "div");
                    builder.AddAttribute(96, "class", "import__container");
                    builder.OpenElement(97, "div");
                    builder.AddAttribute(98, "class", "import-file__button " + (IsKeyFileImported ? "active" : ""));
                    builder.OpenElement(99, "div");
                    builder.AddAttribute(100, "class", "icons-key");
                    builder.OpenElement(101, "span");
                    builder.AddContent(102, Localizer["add_key_file"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(103, "\r\n                                ");
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "input-file-container");
                    builder.OpenComponent<BlazorInputFile.InputFile>(106);
                    // ImportKeyFile receives the files chosen for the private key.
                    builder.AddAttribute(107, "OnChange", EventCallback.Factory.Create<IFileListEntry[]>(this, new Action<IFileListEntry[]>(ImportKeyFile)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    if (!IsCompany)
                    {
                        builder.OpenElement(108, "div");
                        builder.AddAttribute(109, "class", "import-file__label-container");
                        builder.OpenElement(110, "div");
                        builder.AddAttribute(111, "class", "button-label-text " + (IsKeyImporting ? "icons-spinner" : "") + " " + (IsKeyFileImported && !IsCompany ? "icons-success" : ""));
                        if (IsKeyImporting)
                        {
                            builder.OpenElement(112, "div");
                            builder.AddContent(113, Localizer["importing_file"].Value);
                            builder.CloseElement();
                        }
                        else if (IsKeyFileImported)
                        {
                            builder.OpenElement(114, "div");
                            builder.AddContent(115, Localizer["imported_successfully"].Value);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(116, "div");
                            builder.AddContent(117, Localizer["key_file_info"].Value);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // On the Hardware tab the provider select and the device select are gated
                // separately. The provider list appears when HardwareKeyProviders is non-null, and
                // the device list appears when IsDeviceSelectAvailable is true.
                if (SelectedPrivateKeyType == PrivateKeyType.Hardware)
                {
                    if (HardwareKeyProviders != null)
                    {
                        builder.OpenElement(118, "div");
                        builder.AddAttribute(119, "class", "import__container");
                        builder.OpenElement(120, "form");
                        builder.AddAttribute(121, "class", "user-select-form certificate-cmp");
                        builder.OpenElement(122, "select");
                        builder.AddAttribute(123, "class", "form-control custom-scroll");
                        // RequestHardwareKeyProvidersChange receives either "choose_cmp" or a
                        // provider's TypeIndex as the option value.
                        builder.AddAttribute(124, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, RequestHardwareKeyProvidersChange));
                        // Unlike the CMP select, the placeholder here is marked selected only
                        // while no provider is selected.
                        if (IsKeyProviderSelected)
                        {
                            builder.OpenElement(125, "option");
                            builder.AddAttribute(126, "value", "choose_cmp");
                            builder.AddAttribute(127, "id", "0-choose_cmp");
                            builder.AddContent(128, Localizer["select_key_provider"].Value);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(129, "option");
                            builder.AddAttribute(130, "class", "selected");
                            builder.AddAttribute(131, "value", "choose_cmp");
                            builder.AddAttribute(132, "id", "0-choose_cmp");
                            builder.AddAttribute(133, "selected");
                            builder.AddContent(134, Localizer["select_key_provider"].Value);
                            builder.CloseElement();
                        }
                        foreach (KeyProvider keyProvider in HardwareKeyProviders)
                        {
                            // The selected provider is matched by reference, not by value.
                            // SelectedKeyProvider must therefore be one of the instances in
                            // HardwareKeyProviders; an equal copy would leave no option marked.
                            if (ReferenceEquals(SelectedKeyProvider, keyProvider))
                            {
                                builder.OpenElement(135, "option");
                                builder.AddAttribute(136, "class", "selected");
                                builder.AddAttribute(137, "value", keyProvider.TypeIndex);
                                // The id joins TypeIndex and Type, and Type is also the
                                // localization key for the option text.
                                builder.AddAttribute(138, "id", $"{keyProvider.TypeIndex}-{keyProvider.Type}");
                                builder.AddAttribute(139, "selected");
                                builder.AddContent(140, Localizer[keyProvider.Type].Value);
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(141, "option");
                                builder.AddAttribute(142, "value", keyProvider.TypeIndex);
                                builder.AddAttribute(143, "id", $"{keyProvider.TypeIndex}-{keyProvider.Type}");
                                builder.AddContent(144, Localizer[keyProvider.Type].Value);
                                builder.CloseElement();
                            }
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                        if (!IsCompany)
                        {
                            builder.OpenElement(145, "div");
                            builder.AddAttribute(146, "class", "import-file__label-container");
                            builder.OpenElement(147, "div");
                            builder.AddAttribute(148, "class", "button-label-text " + (IsKeyProviderSelected ? "icons-success" : ""));
                            builder.OpenElement(IsKeyProviderSelected ? 149 : 151, "div");
                            builder.AddContent(IsKeyProviderSelected ? 150 : 152, Localizer[IsKeyProviderSelected ? "key_provider_selected" : "key_provider"].Value);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }

                    // The device list reads SelectedKeyProvider.Providers, so
                    // IsDeviceSelectAvailable may be true only while SelectedKeyProvider is
                    // non-null; otherwise this loop dereferences null.
                    if (IsDeviceSelectAvailable)
                    {
                        builder.OpenElement(153, "div");
                        builder.AddAttribute(154, "class", "import__container");
                        builder.OpenElement(155, "form");
                        builder.AddAttribute(156, "class", "user-select-form certificate-cmp");
                        builder.OpenElement(157, "select");
                        builder.AddAttribute(158, "class", "form-control custom-scroll");
                        builder.AddAttribute(159, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, RequestDeviceChange));
                        // When a device is selected, the placeholder still carries the selected
                        // attribute but not the class. When none is selected, it carries the class
                        // but not the attribute.
                        if (IsDeviceSelected)
                        {
                            builder.OpenElement(160, "option");
                            builder.AddAttribute(161, "value", "choose_cmp");
                            builder.AddAttribute(162, "id", "0-choose_cmp");
                            builder.AddAttribute(163, "selected");
                            builder.AddContent(164, Localizer["select_device"].Value);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(165, "option");
                            builder.AddAttribute(166, "class", "selected");
                            builder.AddAttribute(167, "value", "choose_cmp");
                            builder.AddAttribute(168, "id", "0-choose_cmp");
                            builder.AddContent(169, Localizer["select_device"].Value);
                            builder.CloseElement();
                        }
                        foreach (Device device in SelectedKeyProvider.Providers)
                        {
                            // Devices are matched by reference as well, so SelectedDevice must be
                            // an instance taken from SelectedKeyProvider.Providers.
                            if (ReferenceEquals(SelectedDevice, device))
                            {
                                builder.OpenElement(170, "option");
                                builder.AddAttribute(171, "class", "selected");
                                builder.AddAttribute(172, "value", device.Index);
                                builder.AddAttribute(173, "id", $"{device.Index}-{device.Name}");
                                builder.AddAttribute(174, "selected");
                                builder.AddContent(175, Localizer[device.Name].Value);
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(176, "option");
                                builder.AddAttribute(177, "value", device.Index);
                                builder.AddAttribute(178, "id", $"{device.Index}-{device.Name}");
                                builder.AddContent(179, Localizer[device.Name].Value);
                                builder.CloseElement();
                            }
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                        if (!IsCompany)
                        {
                            builder.OpenElement(180, "div");
                            builder.AddAttribute(181, "class", "import-file__label-container");
                            builder.OpenElement(182, "div");
                            builder.AddAttribute(183, "class", "button-label-text " + (IsDeviceSelected ? "icons-success" : ""));
                            builder.OpenElement(IsDeviceSelected ? 184 : 186, "div");
                            builder.AddContent(IsDeviceSelected ? 185 : 187, Localizer[IsDeviceSelected ? "device_selected" : "connected_device"].Value);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }

                builder.OpenElement(188, "div");
                // With IsNeedShowPasswordField set, the class becomes "import__container
                // certificate-password-container-active"; without it, the class ends in
                // "-container".
                builder.AddAttribute(189, "class", "import__container certificate-password-container" + (IsNeedShowPasswordField ? "-active" : ""));
                // The EditForm binds to CreateCertificateModel. CertificateAction runs only on a
                // submit that passes the validator added in RenderPasswordForm.
                builder.OpenComponent<EditForm>(190);
                builder.AddAttribute(191, "Model", CreateCertificateModel);
                builder.AddAttribute(192, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, CertificateAction));
                // The form's EditContext argument is ignored. RenderPasswordForm writes into the
                // builder the form supplies, and its sequence numbers 194–226 fill the gap in this
                // method's numbering.
                builder.AddAttribute(193, "ChildContent", (RenderFragment<EditContext>)(editContext => formBuilder => RenderPasswordForm(formBuilder)));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();

                // In personal mode the success panel is always rendered and only hidden by CSS.
                // Certificate.SerialNumber is read even while the panel is hidden, so Certificate
                // must be non-null whenever this branch renders.
                if (!IsCompany)
                {
                    builder.OpenElement(227, "div");
                    builder.AddAttribute(228, "class", "adding-certificate__renrevel-lic" + (isCertificateReady ? "" : "-hide"));
                    builder.OpenElement(229, "div");
                    builder.AddAttribute(230, "class", "validation-status icons-success");
                    builder.OpenElement(231, "h4");
                    builder.AddContent(232, Localizer["validation_success"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(233, "\r\n                        ");
                    builder.OpenElement(234, "div");
                    builder.AddAttribute(235, "class", "user-id");
                    builder.OpenElement(236, "div");
                    builder.AddAttribute(237, "class", "user-id__block");
                    builder.AddContent(238, Localizer["certificate_id"].Value);
                    builder.AddMarkupContent(239, ":\r\n                                ");
                    builder.OpenElement(240, "span");
                    builder.AddContent(241, Certificate.SerialNumber);
                    builder.CloseElement();
                    builder.AddMarkupContent(242, "\r\n                                ");
                    builder.OpenElement(243, "div");
                    builder.AddAttribute(244, "class", "copy-button");
                    // CopyToClipboard is the base handler behind the copy icon next to the serial
                    // number.
                    builder.AddAttribute(245, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyToClipboard));
                    builder.AddMarkupContent(246, "<i class=\"icons-copy\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // These two closes end the "adding-certificate" div and the wrapper div opened
                // just inside the not-validated branch.
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!IsCompany)
            {
                // After validation in personal mode the business-unit component replaces the
                // import UI. In company mode nothing follows the header once validation succeeds.
                builder.OpenComponent<BusinessUnitInformation>(247);
                builder.AddAttribute(248, "BusinessUnits", BusinessUnits);
                // The component reports a string through AddPrivateKey, and
                // GenerateUserCertificate handles it.
                builder.AddAttribute(249, "AddPrivateKey", EventCallback.Factory.Create<string>(this, GenerateUserCertificate));
                builder.CloseComponent();
            }

            // Closes the outermost "adding-certificate__container" div.
            builder.CloseElement();
        }

        /// <summary>
        /// Fills the EditForm's child content with the password field, its visibility toggle, its
        /// validation message and the submit button. It reads the same base-class state as the main
        /// render.
        /// </summary>
        private void RenderPasswordForm(RenderTreeBuilder builder)
        {
            // Validates CreateCertificateModel through its data-annotation attributes, so
            // OnValidSubmit fires only when they pass.
            builder.OpenComponent<DataAnnotationsValidator>(194);
            builder.CloseComponent();
            builder.AddMarkupContent(195, "\r\n                            ");

            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "form-group certificate__input-group");
            builder.OpenElement(198, "label");
            builder.AddAttribute(199, "for", "password");
            builder.AddContent(200, Localizer["password"].Value);
            builder.AddContent(201, ":");
            builder.CloseElement();
            builder.AddMarkupContent(202, "\r\n                                ");

            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "password-input");
            builder.OpenComponent<InputText>(205);
            builder.AddAttribute(206, "id", "password");
            builder.AddAttribute(207, "class", "form-control");
            // Switching the input type between "text" and "password" is what shows or hides the
            // typed value.
            builder.AddAttribute(208, "type", IsShowingPassword ? "text" : "password");
            builder.AddAttribute(209, "Value", CreateCertificateModel.Password);
            // ValueChanged writes each edit back into the model, so the value passed to Value on
            // the next render stays current.
            builder.AddAttribute(210, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => CreateCertificateModel.Password = value)));
            // InputText needs ValueExpression to identify the model field for validation and to
            // link it to ValidationMessage; the expression must point at the same Password
            // property.
            builder.AddAttribute(211, "ValueExpression", (Expression<Func<string>>)(() => CreateCertificateModel.Password));
            builder.CloseComponent();
            // Each icon state uses its own sequence numbers, so toggling replaces the icon element
            // instead of patching its class.
            builder.OpenElement(IsShowingPassword ? 215 : 212, "i");
            builder.AddAttribute(IsShowingPassword ? 216 : 213, "class", IsShowingPassword ? "icons-eye-blocked" : "icons-eye");
            // Clicking the eye icon calls ShowPassword, which belongs to the base class.
            builder.AddAttribute(IsShowingPassword ? 217 : 214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPassword));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(218, "\r\n                                ");

            builder.OpenComponent<ValidationMessage<string>>(219);
            // Shows the validation errors raised for Password by the DataAnnotationsValidator
            // above.
            builder.AddAttribute(220, "For", (Expression<Func<string>>)(() => CreateCertificateModel.Password));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(221, "\r\n                            ");

            builder.OpenElement(222, "button");
            builder.AddAttribute(223, "type", "submit");
            builder.AddAttribute(224, "class", "certificate__submit-button " + (IsCompany ? "popup-button" : ""));
            builder.OpenElement(225, "div");
            // The submit icon becomes a spinner while the certificate is being validated or
            // generated, and otherwise shows a right arrow.
            builder.AddAttribute(226, "class", IsCertificateValidating || IsCertificateGenerating ? "icons-spinner" : "icons-arrow_right");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
