/*
 * Renders the authorized company-management page by building its render tree by hand from state
 * held in ManagingBase. Until the company list exists, only a loader is shown. After that the page
 * shows a header with a back link, a count summary, an add action, an error line and one row per
 * company with a remove action. Flags on the base class decide which popups are drawn after the
 * page. The popups report back through callbacks bound to this component.
 */
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Shared.Popups;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Pages;

[Authorize]
[Route("/managing")]
public class Managing : ManagingBase
{
    /// <summary>
    /// Page content uses sequence numbers 1 to 62 and the popups use 63 to 81, so the diff never
    /// confuses popup frames with page frames. The popup blocks run whether or not the list has
    /// loaded.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While the list is null only the loader is emitted, but the popup checks below still run.
        if (Companies is null)
        {
            builder.OpenComponent<Loader>(0);
            builder.CloseComponent();
        }
        else
        {
            RenderCompanies(builder);
        }

        if (IsNeedToCreateCompany)
        {
            // The cascading value is named, so descendants of CompaniesPopup that request a
            // cascading parameter named "BusinessUnitsPopup" receive ShowBusinessUnitsPopup as an
            // EventCallback.
            builder.OpenComponent<CascadingValue<EventCallback>>(63);
            builder.AddAttribute(64, "Name", "BusinessUnitsPopup");
            builder.AddAttribute(65, "Value", ShowBusinessUnitsPopup);
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(popupBuilder =>
            {
                popupBuilder.OpenComponent<CompaniesPopup>(67);
                // ClosePopup and Refresh are bound to this component, so invoking them from the
                // popup re-renders this page.
                popupBuilder.AddAttribute(68, "ClosePopup", EventCallback.Factory.Create(this, ClosePopup));
                popupBuilder.AddAttribute(69, "Refresh", EventCallback.Factory.Create(this, Refresh));
                popupBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The create popup takes precedence: if both flags are true, only CompaniesPopup is drawn
        // and this notice waits until creation is no longer needed.
        if (IsNeedToShowShowBusinessUnitsPopup && !IsNeedToCreateCompany)
        {
            builder.OpenComponent<Info>(70);
            builder.AddAttribute(71, "ClosePopup", EventCallback.Factory.Create(this, CloseBusinessUnitsPopup));
            builder.AddAttribute(72, "Title", Localizer["bu_is_missed"].Value);
            builder.AddAttribute(73, "Info", Localizer["bu_is_missed_message"].Value);
            builder.AddAttribute(74, "ConfirmationStyleClass", "info");
            builder.CloseComponent();
        }

        if (IsNeedToDeleteCompany)
        {
            builder.OpenComponent<Confirm>(75);
            builder.AddAttribute(76, "Title", "remove");
            builder.AddAttribute(77, "Question", "are_you_sure_you_want_to_remove_company");
            builder.AddAttribute(78, "ConfirmationStyleClass", "danger");
            builder.AddAttribute(79, "CancelationStyleClass", "success");
            // The user's yes/no answer goes to CompanyDeleteRequest as a bool, and dismissing the
            // dialog goes to ClosePopup.
            builder.AddAttribute(80, "UserRequest", EventCallback.Factory.Create<bool>(this, CompanyDeleteRequest));
            builder.AddAttribute(81, "ClosePopup", EventCallback.Factory.Create(this, ClosePopup));
            builder.CloseComponent();
        }
    }

    private void RenderCompanies(RenderTreeBuilder builder)
    {
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "main-container");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "main-title__container");
        builder.OpenElement(5, "h3");
        builder.AddContent(6, Localizer["companies_managing"].Value);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "back-link-block");
        builder.OpenElement(10, "div");
        // The back link navigates to the application root.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/")));
        builder.AddMarkupContent(12, "<i class=\"icons-arrow_left\"></i> ");
        builder.OpenElement(13, "span");
        builder.AddContent(14, Localizer["back"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "management-info");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "management-info__total");
        // The label depends on the count. Zero shows only the missing-companies text. One shows
        // the singular label with "(1)". Three shows the plural label followed by "(3)".
        if (!Companies.Any())
        {
            builder.OpenElement(20, "span");
            builder.AddContent(21, Localizer["missed_companies"].Value);
            builder.CloseElement();
        }
        else
        {
            if (Companies.Count == 1)
            {
                builder.OpenElement(22, "span");
                builder.AddContent(23, Localizer["found_company"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "span");
                builder.AddContent(25, Localizer["fond_companies"].Value);
                builder.CloseElement();
            }
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "ml-1");
            builder.AddContent(28, $"({Companies.Count})");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "management-info__action");
        // Adding a company only invokes ShowAddCompany here; the popup itself appears on a later
        // render through the flag checked in BuildRenderTree.
        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddCompany));
        builder.OpenElement(35, "span");
        builder.AddContent(36, Localizer["add_company"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(38, " <i class=\"icons-office\">+</i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "management-error-message");
        // The error container is always emitted, even when ErrorMessage is empty, so the layout
        // does not shift when an error appears.
        builder.AddContent(42, ErrorMessage);
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "management-block");
        // Every iteration reuses sequence numbers 46 to 62, and no key is set, so rows are matched
        // to earlier output by their position in Companies.
        foreach (var company in Companies)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "management-item");

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "company management-title-block");
            builder.OpenElement(50, "span");
            builder.AddContent(51, company.Name);
            builder.CloseElement();
            builder.OpenElement(53, "p");
            builder.AddContent(54, company.EDRPOU);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "management-actions");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "management-remove icons-trash");
            // The foreach variable is fresh in each iteration, so each row's lambda passes that
            // row's own company Id to ShowDeleteCompany.
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDeleteCompany(company.Id)));
            builder.OpenElement(61, "span");
            builder.AddContent(62, Localizer["remove"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        // Closes main-container, which was opened at the top of this method and wraps the whole
        // page body.
        builder.CloseElement();
    }
}
