/*
 * Holds the parent callbacks for a companies popup and one flag, IsManagerCreating, which
 * ChangeLocation sets from a certificate-validation result before re-rendering.
 */
using Microsoft.AspNetCore.Components;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;
public class CompaniesBase : ComponentBase
{
    [Parameter] public EventCallback ClosePopup { get; set; }
    [Parameter] public EventCallback ShowPopup { get; set; }
    [Parameter] public EventCallback Refresh { get; set; }
    protected bool IsManagerCreating { get; set; }

    protected void ChangeLocation(bool isCertificateValidated)
    {
        IsManagerCreating = isCertificateValidated;
        StateHasChanged();
    }
}
