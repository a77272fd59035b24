using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Pages;

/// <summary>
/// Code-behind for the companies page: loads the companies, opens the add-company popup and
/// deletes a company after confirmation.
/// </summary>
public class ManagingBase : ComponentBase
{
    #region DI
    [Inject]
    protected IStringLocalizer<App> Localizer { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    [Inject]
    private CompaniesService CompaniesService { get; set; }

    [Inject]
    private ProtectedLocalStorage LocalStorageService { get; set; }
    #endregion

    #region Properties
    /// <summary>
    /// Null until the first load ends.
    /// </summary>
    protected List<CompanyEntity> Companies { get; set; }

    protected bool IsNeedToCreateCompany { get; set; }

    protected bool IsNeedToShowShowBusinessUnitsPopup { get; set; }

    protected bool IsNeedToDeleteCompany { get; set; }

    protected string ErrorMessage { get; set; } = string.Empty;

    /// <summary>
    /// Cascaded to the add-company popup, so its children can show the "no business units" notice.
    /// </summary>
    protected EventCallback ShowBusinessUnitsPopup { get; set; }

    private Guid _companyToDelete;
    #endregion

    protected override async Task OnInitializedAsync()
    {
        ShowBusinessUnitsPopup = EventCallback.Factory.Create(this, () => IsNeedToShowShowBusinessUnitsPopup = true);
        await Refresh();
        await base.OnInitializedAsync();
    }

    protected async Task Refresh()
    {
        var token = (await LocalStorageService.GetAsync<TokenModel>("TokenModel")).Value;
        Companies = await CompaniesService.GetCompanies(token);
        StateHasChanged();
    }

    protected void ShowAddCompany()
    {
        IsNeedToCreateCompany = true;
    }

    protected void ShowDeleteCompany(Guid id)
    {
        _companyToDelete = id;
        IsNeedToDeleteCompany = true;
    }

    protected void ClosePopup()
    {
        IsNeedToCreateCompany = false;
        IsNeedToDeleteCompany = false;
    }

    protected void CloseBusinessUnitsPopup()
    {
        IsNeedToShowShowBusinessUnitsPopup = false;
    }

    /// <summary>
    /// The dialog closes whatever the answer; only true deletes, and the list is then reloaded.
    /// </summary>
    protected async Task CompanyDeleteRequest(bool answer)
    {
        IsNeedToDeleteCompany = false;
        if (!answer)
            return;

        var token = (await LocalStorageService.GetAsync<TokenModel>("TokenModel")).Value;
        if (await CompaniesService.DeleteCompany(_companyToDelete, token))
            await Refresh();
    }
}
