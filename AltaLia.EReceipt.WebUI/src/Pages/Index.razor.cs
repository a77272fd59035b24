/*
 * Renders the application's root page from the state flags and handlers supplied by IndexBase.
 * While IsLoading is true only a loader is shown. Otherwise, unless IsUpdating is set, a
 * two-column block is drawn: the registration form when IsRegisterLocation is true, or else an
 * AuthorizeView that shows a login panel to anonymous users and a title panel to signed-in users,
 * each followed by a contact-info column. When IsUpdating is set, anonymous users get the title
 * and the updater instead. Popups are then appended independently, each controlled by its own
 * flag, so several can be open at once. Child events come back through EventCallbacks bound to
 * this component, so Blazor re-renders the page after each handler finishes.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Client;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebUI.Services;

namespace AltaLia.EReceipt.WebUI.Pages
{
    [Route("/")]
    public class Index : IndexBase
    {
        /// <summary>
        /// Each literal number passed to the builder marks one fixed source position that Blazor
        /// uses to match elements between renders. A position must keep the same number, and
        /// numbers must not be shared across positions, or diffing will match the wrong nodes.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // While loading, nothing else is rendered, so no popup can appear until IsLoading
            // turns false.
            if (IsLoading)
            {
                __builder.OpenComponent<Shared.Loader>(0);
                __builder.CloseComponent();
            }
            else
            {
                // The main block and the updater view below are mutually exclusive, because one
                // checks !IsUpdating and the other checks IsUpdating.
                if (!IsUpdating)
                {
                    __builder.OpenElement(1, "div");
                    // The class depends on IsNeedCreateClient. When it is false the class is
                    // "main-block main-page-view"; when it is true it is "main-block " with a
                    // trailing space and no second class.
                    __builder.AddAttribute(2, "class", "main-block " + (!IsNeedCreateClient ? "main-page-view" : ""));

                    __builder.OpenElement(3, "div");
                    __builder.AddAttribute(4, "class", "main-container");

                    // Registration mode replaces the whole authorization view, so the login panel
                    // is not shown to anyone while IsRegisterLocation is true.
                    if (IsRegisterLocation)
                    {
                        __builder.OpenElement(5, "div");
                        __builder.AddAttribute(6, "class", "main-block__info ");

                        __builder.OpenComponent<ClientCreate>(7);
                        // ClientCreate reports the entered CreateClientModel, and Register in the
                        // base class handles it. Because the callback is bound to this, the page
                        // re-renders once Register completes.
                        __builder.AddAttribute(8, "RegisterClient", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<CreateClientModel>>(EventCallback.Factory.Create<CreateClientModel>(this, Register)));
                        // This value is read on each render. A change in the base class reaches
                        // ClientCreate only after this page re-renders.
                        __builder.AddAttribute(9, "IsRegistring", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsRegistring));
                        // The same ChangeLocation handler is also passed to the login panel below,
                        // so both modes share one way to switch location.
                        __builder.AddAttribute(10, "ChangeLocation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ChangeLocation)));
                        __builder.CloseComponent();

                        __builder.AddMarkupContent(11, "\r\n                        ");
                        __builder.OpenElement(12, "div");
                        __builder.AddAttribute(13, "class", "main-block__separator " + (IsUpdating ? "updating" : ""));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(14, "\r\n                        ");

                        __builder.OpenElement(15, "div");
                        __builder.AddAttribute(16, "class", "main-block__logo " + (IsUpdating ? "updating" : ""));


                        // These four localized contact lines are repeated with different sequence
                        // numbers in the other branch. An edit to one copy must be made to the
                        // other to keep both modes identical.
                        __builder.OpenElement(17, "div");
                        __builder.AddAttribute(18, "class", "contact-info");

                        __builder.OpenElement(19, "div");
                        __builder.AddContent(20, Localizer["renrevel_contact_phone_1"].Value);
                        __builder.CloseElement();

                        __builder.AddMarkupContent(21, "\r\n                                ");
                        __builder.OpenElement(22, "div");
                        __builder.AddContent(23, Localizer["renrevel_contact_phone_2"].Value);
                        __builder.CloseElement();

                        __builder.AddMarkupContent(24, "\r\n                                ");
                        __builder.OpenElement(25, "div");
                        __builder.AddContent(26, Localizer["renrevel_contact_phone_3"].Value);
                        __builder.CloseElement();

                        __builder.AddMarkupContent(27, "\r\n                                ");
                        __builder.OpenElement(28, "div");
                        __builder.AddContent(29, Localizer["renrevel_contact_email"].Value);
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.CloseElement();

                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(30, "div");
                        __builder.AddAttribute(31, "class", "main-block__info ");

                        __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(32);
                        // NotAuthorized is used for users without an authenticated identity. It
                        // wires the login panel's events to the base-class handlers and passes
                        // IsNeedCreateClient down as a plain value.
                        __builder.AddAttribute(33, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (__builder2) =>
                        {
                            __builder2.OpenComponent<Shared.Login>(34);
                            __builder2.AddAttribute(35, "ShowConfirmPopup", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ShowConfirmPopup)));
                            __builder2.AddAttribute(36, "ChangeLicenseStatus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, ChangeLicenseStatus)));
                            __builder2.AddAttribute(37, "IsNeedCreateClient", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsNeedCreateClient));
                            __builder2.AddAttribute(38, "RestoreClient", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, RestoreClient)));
                            __builder2.AddAttribute(39, "ChangeLocation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ChangeLocation)));
                            // The Login parameter named IsForgotPassword is an event, not a flag.
                            // Raising it opens the password popup through ShowPasswordPopup.
                            __builder2.AddAttribute(40, "IsForgotPassword", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ShowPasswordPopup)));
                            // Likewise, IsUpdateAvailable is an event that runs ValidateUpdates.
                            __builder2.AddAttribute(41, "IsUpdateAvailable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ValidateUpdates)));
                            __builder2.CloseComponent();
                        }
                        ));
                        // Signed-in users see only the icon, heading and localized subtitle here.
                        // The heading markup is static text, while the subtitle comes from
                        // Localizer.
                        __builder.AddAttribute(42, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (__builder2) =>
                        {
                            __builder2.OpenElement(43, "div");
                            __builder2.AddAttribute(44, "class", "title-container " + (IsUpdating ? "updating" : ""));

                            __builder2.AddMarkupContent(45, "<div class=\"title-container__icon\"><img src=\"/images/hipos.png\" alt=\"Alternate Text\"></div>\r\n                                    ");
                            __builder2.OpenElement(46, "div");
                            __builder2.AddAttribute(47, "class", "title-container__text");
                            __builder2.AddMarkupContent(48, "<h1>HiPOS</h1>\r\n                                        ");
                            __builder2.OpenElement(49, "p");
                            __builder2.AddAttribute(50, "class", "subtitle");
                            __builder2.AddContent(51, Localizer["prro_info"].Value);
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        ));
                        // While the authentication state is still being resolved, a loader is
                        // shown in place of either panel.
                        __builder.AddAttribute(52, "Authorizing", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                        {
                            __builder2.OpenComponent<Shared.Loader>(53);
                            __builder2.CloseComponent();
                        }
                        ));
                        __builder.CloseComponent();

                        __builder.AddMarkupContent(54, "\r\n                        ");
                        __builder.OpenElement(55, "div");
                        __builder.AddAttribute(56, "class", "main-block__separator " + (IsUpdating ? "updating" : ""));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(57, "\r\n                        ");

                        __builder.OpenElement(58, "div");
                        __builder.AddAttribute(59, "class", "main-block__logo " + (IsUpdating ? "updating" : ""));


                        __builder.OpenElement(60, "div");
                        __builder.AddAttribute(61, "class", "contact-info");

                        __builder.OpenElement(62, "div");
                        __builder.AddContent(63, Localizer["renrevel_contact_phone_1"].Value);
                        __builder.CloseElement();

                        __builder.AddMarkupContent(64, "\r\n                                ");
                        __builder.OpenElement(65, "div");
                        __builder.AddContent(66, Localizer["renrevel_contact_phone_2"].Value);
                        __builder.CloseElement();

                        __builder.AddMarkupContent(67, "\r\n                                ");
                        __builder.OpenElement(68, "div");
                        __builder.AddContent(69, Localizer["renrevel_contact_phone_3"].Value);
                        __builder.CloseElement();

                        __builder.AddMarkupContent(70, "\r\n                                ");
                        __builder.OpenElement(71, "div");
                        __builder.AddContent(72, Localizer["renrevel_contact_email"].Value);
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();

                    __builder.CloseElement();
                }

                // The updater is placed inside an AuthorizeView, so whether it appears still
                // depends on authentication.
                if (IsUpdating)
                {
                    __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(73);
                    // Anonymous users get the title block followed by the Updater component.
                    __builder.AddAttribute(74, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (__builder2) =>
                    {
                        __builder2.OpenElement(75, "div");
                        __builder2.AddAttribute(76, "class", "main-container");

                        __builder2.OpenElement(77, "div");
                        __builder2.AddAttribute(78, "class", "main-block__info ");

                        __builder2.OpenElement(79, "div");
                        __builder2.AddAttribute(80, "class", "main-page-view main-block");

                        __builder2.OpenElement(81, "div");
                        __builder2.AddAttribute(82, "class", "title-container " + (IsUpdating ? "updating" : ""));

                        __builder2.AddMarkupContent(83, "<div class=\"title-container__icon\"><img src=\"/images/hipos.png\" alt=\"Alternate Text\"></div>\r\n                                ");
                        __builder2.OpenElement(84, "div");
                        __builder2.AddAttribute(85, "class", "title-container__text");
                        __builder2.AddMarkupContent(86, "<h1>HiPOS</h1>\r\n                                    ");
                        __builder2.OpenElement(87, "p");
                        __builder2.AddAttribute(88, "class", "subtitle");
                        __builder2.AddContent(89, Localizer["prro_info"].Value);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();

                        __builder2.AddMarkupContent(90, "\r\n\r\n                ");

                        __builder2.OpenComponent<Shared.Updater>(91);
                        __builder2.CloseComponent();
                    }
                    ));
                    // This fragment is empty, so a signed-in user sees nothing from this section
                    // while IsUpdating is true.
                    __builder.AddAttribute(92, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (__builder2) =>
                    {

                    }
                    ));
                    // As above, a loader covers the period before the authentication state is
                    // known.
                    __builder.AddAttribute(93, "Authorizing", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                    {
                        __builder2.OpenComponent<Shared.Loader>(94);
                        __builder2.CloseComponent();
                    }
                    ));
                    __builder.CloseComponent();
                }

                // Each popup below is tested separately and rendered after the main content, in
                // this order. If several flags are true, all of those popups are present together.
                if (IsInvalidLicenseStatus)
                {
                    __builder.OpenComponent<Shared.Popups.InvalidLicense>(95);
                    // Title receives the LocalizedString itself. LocalizedString converts
                    // implicitly to string through its Value, so the effect matches the .Value
                    // calls elsewhere.
                    __builder.AddAttribute(96, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["licence_is_invalid"]));
                    __builder.CloseComponent();
                }

                if (ShowConfirmationPopup)
                {
                    __builder.OpenComponent<Shared.Popups.ConfirmEmail>(97);
                    // ConfirmEmail supplies a RecipientAddress when it asks for a resend, and
                    // ResendConfirmationEmail receives it.
                    __builder.AddAttribute(98, "ResendConfirmationEmail", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<RecipientAddress>>(EventCallback.Factory.Create<RecipientAddress>(this, ResendConfirmationEmail)));
                    // Close is shared by every popup on this page. It is the single handler for
                    // dismissing any of them.
                    __builder.AddAttribute(99, "ClosePopup", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Close)));
                    __builder.CloseComponent();
                }

                if (ShowForgotPasswordPopup)
                {
                    __builder.OpenComponent<Shared.Popups.Confirm>(100);
                    __builder.AddAttribute(101, "Question", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["password_restore_message"].Value));
                    // This title is a fixed literal rather than a Localizer lookup, so it does not
                    // change with the current culture.
                    __builder.AddAttribute(102, "Title", ("відновлення паролю"));
                    __builder.AddAttribute(103, "CancelationAnswer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["cancel"].Value));
                    __builder.AddAttribute(104, "ConfirmationAnswer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["reset_password"].Value));
                    __builder.AddAttribute(105, "ClosePopup", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Close)));
                    // Confirm reports a bool through UserRequest, and ForgotPassword receives it.
                    // The same pattern feeds RestoreData and Update below.
                    __builder.AddAttribute(106, "UserRequest", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, ForgotPassword)));
                    // The three Confirm popups use the same pair of button style classes and the
                    // same narrow container class. Only the texts and the UserRequest handler
                    // differ between them.
                    __builder.AddAttribute(107, "CancelationStyleClass", "danger");
                    __builder.AddAttribute(108, "ConfirmationStyleClass", "primary");
                    __builder.AddAttribute(109, "CustomPopupStyleClass", "narrow-popup-container");
                    __builder.CloseComponent();
                }

                if (ShowMoveDataAvailablePopup)
                {
                    __builder.OpenComponent<Shared.Popups.Confirm>(110);
                    __builder.AddAttribute(111, "Question", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["you_want_to_move_data"].Value));
                    __builder.AddAttribute(112, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["move_data_available_title"]));
                    __builder.AddAttribute(113, "CancelationAnswer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["cancel"].Value));
                    __builder.AddAttribute(114, "ConfirmationAnswer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["confirm"].Value));
                    __builder.AddAttribute(115, "ClosePopup", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Close)));
                    // RestoreData is run through this popup when ShowMoveDataAvailablePopup is
                    // set.
                    __builder.AddAttribute(116, "UserRequest", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, RestoreData)));
                    __builder.AddAttribute(117, "CancelationStyleClass", "danger");
                    __builder.AddAttribute(118, "ConfirmationStyleClass", "primary");
                    __builder.AddAttribute(119, "CustomPopupStyleClass", "narrow-popup-container");
                    __builder.CloseComponent();
                }


                if (ShowUpdateAvailablePopup)
                {
                    __builder.OpenComponent<Shared.Popups.Confirm>(120);
                    __builder.AddAttribute(121, "Question", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["update_available_message"].Value));
                    __builder.AddAttribute(122, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["update_available_title"].Value));
                    __builder.AddAttribute(123, "CancelationAnswer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["cancel"].Value));
                    __builder.AddAttribute(124, "ConfirmationAnswer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["update"].Value));
                    __builder.AddAttribute(125, "ClosePopup", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Close)));
                    // Update is the handler bound to the update prompt's answer.
                    __builder.AddAttribute(126, "UserRequest", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, Update)));
                    __builder.AddAttribute(127, "CancelationStyleClass", "danger");
                    __builder.AddAttribute(128, "ConfirmationStyleClass", "primary");
                    __builder.AddAttribute(129, "CustomPopupStyleClass", "narrow-popup-container");
                    __builder.CloseComponent();
                }


                if (IsNeedToShowRestoringPopup)
                {
                    // RestoringData is given the current ApiStateModel on each render. Progress
                    // shown in the popup changes only when this page re-renders.
                    __builder.OpenComponent<Shared.Popups.RestoringData>(130);
                    __builder.AddAttribute(131, "RestoreStatus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ApiStateModel>(ApiStateModel));
                    __builder.CloseComponent();
                }
            }
        }
    }
}
