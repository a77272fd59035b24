/*
 * Renders the user-management page as a list of user cards, building its markup directly with a
 * RenderTreeBuilder rather than from a template. While the Users collection from UsersManagingBase
 * is null, only a loader is shown. Once it is set, the page shows a title with a back link, a
 * found-users counter, a create-user link, an error line and one card per user built by
 * RenderUser. Each card's buttons call back into the base class: ShowChangePassword for the key
 * button and NavigateTo for the edit button. The ChangePassword popup is rendered last whenever
 * IsNeedToChangePassword is set, and it closes through ClosePopup.
 */
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Shared.Popups;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// A signed-in user needs any one of the three listed roles to reach this route; anyone else is
    /// turned away by the authorization layer before the page renders.
    /// </summary>
    [Authorize(Roles = "ADMIN, SUPPORT, MANAGER")]
    [Route("/usersmanagement")]
    public class UsersManaging : UsersManagingBase
    {
        /// <summary>
        /// Sequence numbers are fixed literals tied to each position in the code, so Blazor's diff
        /// can match frames between renders. They must stay constant and unique per call site when
        /// markup is added or moved, or updates will replace elements instead of patching them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Null means the list has not been loaded yet, which is different from an empty list;
            // the empty case is handled further down with the no_users label.
            if (Users == null)
            {
                builder.OpenComponent<Loader>(0);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "main-container");

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "main-title__container");
                builder.OpenElement(5, "h3");
                builder.AddContent(6, Localizer["UsersManagement"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(7, "\r\n\r\n            ");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "back-link-block");
                builder.OpenElement(10, "div");
                // The back link is a clickable div that goes to the root path using client-side
                // navigation, without forcing a full page reload.
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/", false, false)));
                builder.AddMarkupContent(12, "<i class=\"icons-arrow_left\"></i>\r\n                    ");
                builder.OpenElement(13, "span");
                builder.AddContent(14, Localizer["back"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(15, "\r\n        ");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "management-info");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "management-info__total");
                // Picks the counter wording. Zero users shows only no_users, one shows found_user
                // followed by "(1)", and for example five shows found_users followed by "(5)".
                if (!Users.Any())
                {
                    builder.OpenElement(20, "span");
                    builder.AddContent(21, Localizer["no_users"].Value);
                    builder.CloseElement();
                }
                else
                {
                    if (Users.Count == 1)
                    {
                        builder.OpenElement(22, "span");
                        builder.AddContent(23, Localizer["found_user"].Value);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(24, "span");
                        builder.AddContent(25, Localizer["found_users"].Value);
                        builder.CloseElement();
                    }
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "ml-1");
                    builder.AddContent(28, "(");
                    builder.AddContent(29, Users.Count);
                    builder.AddContent(30, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(31, "\r\n            ");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "management-info__action");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/create-user", false, false)));
                builder.OpenElement(35, "span");
                builder.AddContent(36, Localizer["create_user"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(37, "\r\n                ");
                builder.AddMarkupContent(38, "<i class=\"icons-user\">+</i>");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(39, "\r\n        ");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "management-error-message");
                // This div is always emitted, so the layout keeps its place. When ErrorMessage is
                // null or empty the div simply has no text.
                builder.AddContent(42, ErrorMessage);
                builder.CloseElement();

                builder.AddMarkupContent(43, "\r\n        ");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "management-block");
                // RenderUser reuses the same sequence numbers, 46 to 93, on every pass. Blazor
                // accepts this because repeated sequences inside a loop are matched by order.
                foreach (var user in Users)
                {
                    RenderUser(builder, user);
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            // This check sits outside the Users branch, so the popup can appear even while the
            // loader is showing. It reads UserUpdateId.Value, which ShowChangePassword or related
            // base code is expected to have set before the flag turns true.
            if (IsNeedToChangePassword)
            {
                builder.OpenComponent<ChangePassword>(94);
                builder.AddAttribute(95, "ClosePopup", EventCallback.Factory.Create(this, (Action)ClosePopup));
                builder.AddAttribute(96, "UserUpdateId", UserUpdateId.Value);
                builder.AddAttribute(97, "UserUpdateModel", UserUpdateModel);
                builder.CloseComponent();
            }
        }

        private void RenderUser(RenderTreeBuilder builder, UserViewModel user)
        {
            builder.OpenElement(46, "div");
            // Builds the card's class from two flags. An inactive user with an open shift gets
            // "management-item inactive shift-is-open", while an active user with no shift gets
            // "management-item" followed by blank padding.
            builder.AddAttribute(47, "class", "management-item " + (user.IsActive ? "" : "inactive") + " " + (user.IsShiftOpen ? "shift-is-open" : ""));

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "icons-user management-title-block");
            builder.OpenElement(50, "span");
            builder.AddContent(51, user.UserName);
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n                        ");
            builder.OpenElement(53, "p");
            builder.AddContent(54, user.FirstName);
            builder.AddContent(55, "\u00A0");
            builder.AddContent(56, user.LastName);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(57, "\r\n                    ");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "management-name");
            builder.OpenElement(60, "p");
            // The lowercased role name is used as the localization key, so the role "CASHIER"
            // looks up "cashier".
            builder.AddContent(61, Localizer[user.RoleName.ToLower()].Value);
            builder.CloseElement();
            var roleName = user.RoleName;
            // The certificate expiry line appears only for active users whose role is exactly
            // CASHIER or CHIEFCASHIER. The match is case-sensitive and uses the raw RoleName.
            if ((roleName == "CASHIER" || roleName == "CHIEFCASHIER") && user.IsActive)
            {
                // When ValidTo is missing, the current time is passed to LabelStyle, so the label
                // is styled as if it expires now. The date element below computes the same style
                // again, so the caption and the date always look the same.
                var validToStyle = LabelStyle(user.ValidTo ?? DateTime.Now);
                builder.OpenElement(62, "p");
                builder.AddAttribute(63, "style", validToStyle);
                builder.AddContent(64, Localizer["certificate_dateTo"].Value);
                builder.AddContent(65, ": ");
                builder.CloseElement();
                builder.AddMarkupContent(66, "\r\n                            ");
                builder.OpenElement(67, "p");
                builder.AddAttribute(68, "style", LabelStyle(user.ValidTo ?? DateTime.Now));
                // With no ValidTo the null-conditional call yields null, so the date paragraph
                // renders empty next to its caption.
                builder.AddContent(69, user.ValidTo?.ToShortDateString());
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(70, "\r\n                    ");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "management-actions");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "management-edit icons-key");
            // Each lambda captures the loop's own user, because the foreach variable is new on
            // every iteration. That way each card's key and edit buttons act on that card's user.
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowChangePassword(user)));
            builder.OpenElement(76, "span");
            builder.AddContent(77, Localizer["change_password"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(78, "\r\n                        ");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "management-edit icons-pencil");
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(user)));
            builder.OpenElement(82, "span");
            builder.AddContent(83, Localizer["edit"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(84, "\r\n                    ");
            builder.OpenElement(85, "div");
            // The status block is marked active or inactive independently of the shift. Its text
            // appears only when a shift is open.
            builder.AddAttribute(86, "class", "management-status  " + (user.IsActive ? "active" : "inactive"));
            if (user.IsShiftOpen)
            {
                builder.OpenElement(87, "div");
                // A shift is shown as offline if this user is marked manually offline or if the
                // page-wide IsOffline flag is set; otherwise it is shown as online.
                if (user.IsManualOffline || IsOffline)
                {
                    builder.OpenElement(88, "span");
                    builder.AddContent(89, Localizer["shift_is_open"].Value);
                    builder.AddContent(90, " (offline)");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(91, "span");
                    builder.AddContent(92, Localizer["shift_is_open"].Value);
                    builder.AddContent(93, " (online)");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
