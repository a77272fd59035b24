/*
 * Loads the certificate authorities' settings for the instructions page and shows a loading state
 * while it waits.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EuSignCpWrapper.Entities.Models;
using System.Collections.Generic;
using Microsoft.JSInterop;

namespace AltaLia.EReceipt.WebUI.Pages
{
    public class InstructioninfoBase : ComponentBase
    {
        [Inject]
        private ICertificateService CertificateService { get; set; }

        protected bool IsLoading { get; set; }

        protected List<CASettings> Settings { get; set; }

        protected override async Task OnInitializedAsync()
        {
            IsLoading = true;
            // A null result becomes an empty list, so the page always has a list to iterate.
            Settings = await CertificateService.GetCmpInfo() ?? new List<CASettings>();
            IsLoading = false;
            StateHasChanged();

            await base.OnInitializedAsync();
        }
    }
}
