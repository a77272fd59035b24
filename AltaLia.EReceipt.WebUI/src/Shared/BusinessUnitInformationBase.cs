/*
 * Displays the business units supplied by the parent; Register asks the parent to add a private
 * key by invoking AddPrivateKey with an empty string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.Prro.Dto.BusinessUnit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class BusinessUnitInformationBase : ComponentBase
    {
        [Parameter]
        public List<BusinessUnitEntity> BusinessUnits { get; set; }
        [Parameter]
        public EventCallback<string> AddPrivateKey { get; set; }

        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }
        
        protected async Task Register()
        {
            await AddPrivateKey.InvokeAsync(string.Empty);
        }
    }
}
