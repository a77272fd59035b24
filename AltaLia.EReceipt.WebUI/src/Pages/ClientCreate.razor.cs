/*
 * Base component for a client registration form. It creates an empty CreateClientModel on
 * initialization and passes it to the parent through the RegisterClient callback. Two flags
 * control whether the password field and the confirm-password field are shown in plain text.
 */
using AltaLia.EReceipt.SharedModels.Client;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;

namespace AltaLia.EReceipt.WebUI.Pages
{
    public class ClientCreateBase: ComponentBase
    {
        [Parameter]
        public EventCallback<CreateClientModel> RegisterClient { get; set; }

        [Parameter]
        public EventCallback ChangeLocation { get; set; }

        [Parameter]
        public bool IsRegistring { get; set; }

        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        [Inject]
        protected AuthHttpService AuthHttpService { get; set; }

        [Inject]
        protected ProtectedLocalStorage LocalStorageService { get; set; }

        [Inject]
        protected AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        protected bool IsLoading { get; set; }

        protected bool IsShowingPassword { get; set; }
        protected bool IsShowingConfirmPassword { get; set; }

        protected CreateClientModel Admin { get; set; }

        protected override async Task OnInitializedAsync()
        {

            // The model is assigned before the first await, so the first render already has an
            // instance to bind the form fields to.
            Admin = new CreateClientModel();
            await base.OnInitializedAsync();
        }

        protected async Task Register()
        {
            // The same Admin instance that the form edited is handed to the parent. No validation
            // or HTTP call happens here; the parent's handler decides what to do with the model.
            await RegisterClient.InvokeAsync(Admin);
        }

        protected void ShowPassword()
        {
            // Each toggle flips only its own field. Showing the password does not affect the
            // confirm-password field, and the reverse also holds.
            IsShowingPassword = !IsShowingPassword;
            StateHasChanged();
        }
        protected void ShowConfirmPassword()
        {
            IsShowingConfirmPassword = !IsShowingConfirmPassword;
            StateHasChanged();
        }

    }
}
