/*
 * Runs the start page. It subscribes to application-wide update and restore events, and after the
 * first render it decides what to show: registration of the first administrator when none exists,
 * and an offer to move data from SQLite to MS SQL. It also handles registration, resending the
 * confirmation e-mail, password reset, starting an update and the data move. While the API reports
 * a restore in progress, it polls every five seconds and redraws only when the percentage or the
 * message changes. Dispose removes the handlers so that AppState's static events stop calling a
 * page that is gone.
 */
using System;
using AltaLia.Prro.Documents;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using System.Text.Json;
using AltaLia.Prro.Dto;
using Newtonsoft.Json;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Microsoft.JSInterop;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.WebUI.Services;

namespace AltaLia.EReceipt.WebUI.Pages
{
    public class IndexBase : ComponentBase, IDisposable
    {
		#region DI
		[Inject]
        protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] 
        private IUpdaterService UpdaterService { get; set; }
        [Inject]
        private IUserService UserService { get; set; }
        [Inject]
        public InterceptorHttpService Interceptor { get; set; }
        [Inject]
        protected ProtectedLocalStorage LocalStorageService { get; set; }
        [Inject]
        protected AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        protected AuthHttpService AuthHttpService { get; set; }
        [Inject]
        private ISystemService SystemService { get; set; }
        [Inject]
        protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; } 
        #endregion

        public string ClientMail { get; set; }
        protected bool IsLoading { get; set; } = true;
        protected bool IsNeedCreateClient { get; set; }
        protected bool IsRegisterLocation { get; set; }
        protected bool IsUpdating { get; set; }
        protected bool IsInvalidLicenseStatus { get; set; }
        protected bool IsRegistring { get; set; }
        protected bool ShowConfirmationPopup { get; set; }
        protected bool ShowForgotPasswordPopup { get; set; }
        protected bool ShowUpdateAvailablePopup { get; set; }
        protected bool IsNeedToShowRestoringPopup { get; set; }
        protected bool ShowMoveDataAvailablePopup { get; set; }
        protected ApiStateModel ApiStateModel { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Paired with DisposeEvent in Dispose.
            Interceptor.RegisterEvent();
            AppState.UpdatingStatusChanged += UpdatingStatusChanged;
            AppState.AppStateStatusChanged += RestoringStatusChanged;
            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Guarded by firstRender, so these checks run once per page instance.
            if (firstRender)
            {
                // The cached status is shown first and then overwritten by the fresh value from
                // UpdaterService below.
                IsUpdating = AppState.UpdatingStatus;

                // No administrator means a first run, so both the client-creation form and the
                // registration location view are turned on.
                if (!await UserService.CheckIfAdminAvailable())
                {
                    IsNeedCreateClient = true;
                    IsRegisterLocation = true;
                }

                // Cleared here but drawn only at the StateHasChanged below, together with the
                // update and data-move results.
                IsLoading = false;

                IsUpdating = await UpdaterService.GetStatus();
                bool moveDataAvailable = await SystemService.IsNeedMoveFromSqLiteToMsSql();

				if (moveDataAvailable)
					ShowMoveDataAvailablePopup = true;

				StateHasChanged();
			}

            await base.OnAfterRenderAsync(firstRender);
        }

		protected async Task Register(EReceipt.SharedModels.Client.CreateClientModel admin)
        {
            // Set and drawn before the calls, so the page shows the registering state while they
            // run.
            IsRegistring = true;
            StateHasChanged();
            
            // The client is created with the version the updater reports as current.
            admin.Version = await UpdaterService.GetCurrentVersion();
            var res = await UserService.CreateClient(admin);
            
            // On failure, the form stays open with what was entered.
            if(res)
            {
                ShowConfirmationPopup = true;
                IsNeedCreateClient = false;
                IsRegisterLocation = false;
                
                StateHasChanged();
            }

            // Cleared whatever the outcome.
            IsRegistring = false;
            StateHasChanged();
        }

        private void UpdatingStatusChanged(bool status)
        {
            // InvokeAsync moves the redraw onto the renderer's context, because the event can be
            // raised from elsewhere.
            IsUpdating = status;
            InvokeAsync(StateHasChanged);
        }

        protected void ChangeLocation()
        {
            IsRegisterLocation = !IsRegisterLocation;
        }

        protected void RestoreClient()
        {
            // Hides the create form but leaves IsRegisterLocation as it is.
            IsNeedCreateClient = false;
        }

        public void ChangeLicenseStatus(bool isInvalidLicenseStatus)
        {
            IsInvalidLicenseStatus = isInvalidLicenseStatus;
        }
        
        protected void ShowConfirmPopup()
        {
            ShowConfirmationPopup = true;
            StateHasChanged();
        }

        protected async void ResendConfirmationEmail(EReceipt.SharedModels.Receipt.RecipientAddress recepientAdress)
        {
            var result = await UserService.ResendConfirmationEmail(recepientAdress);

            if (result) 
                Close();
        }

        protected async void RestoringStatusChanged()
        {
			if (IsNeedToShowRestoringPopup) return; // IsNeedToShowRestoringPopup to avoid changing state when popup already exist  

			// A fresh model starts with default values, so the first status carrying any other
			// percent or message counts as a change.
			ApiStateModel = new ApiStateModel();

			IsNeedToShowRestoringPopup = true;
			StateHasChanged();

			// Polls every 5000 ms, with the first check five seconds after the popup appears.
			while (true)
            {
				await Task.Delay(5000);

				var status = await AuthHttpService.GetRepairStatus();

				// A null status counts as finished, since ?? false makes the condition true; past
				// this check, status is non-null.
				if (!(status?.InProgress ?? false))
				{
					// The final status, which may be null, is kept.
					ApiStateModel = status;
					IsNeedToShowRestoringPopup = false;
					StateHasChanged();
					break;
				}

				// Redraws only on change: 40 followed by 40 with the same message draws nothing,
				// while 40 followed by 55 redraws.
				if (status.Percent != ApiStateModel.Percent || status.Message != ApiStateModel.Message)
				{
					ApiStateModel = status;
					StateHasChanged();
				}
			}

			// The location view is turned off once the restore has ended.
			IsRegisterLocation = false;
			StateHasChanged();
		}

        protected void Close()
        {
            // Closes all four of these popups at once and leaves the restoring popup alone.
            ShowConfirmationPopup = false;
            ShowForgotPasswordPopup = false;
            ShowUpdateAvailablePopup = false;
            ShowMoveDataAvailablePopup = false;
            StateHasChanged();
        }

        protected async Task ForgotPassword(bool request)
        {
            // Only a yes sends the reset; the popup closes either way.
            if (request)
                await UserService.ResetPassword();

            Close();
            StateHasChanged();
        }

        protected void Update(bool request)
        {
            // The popup closes before the answer is checked, so a no only closes it.
            Close();

            if (!request)
                return;

            // The update starts only when the updater is running; otherwise a localized error is
            // shown.
            if (!UpdaterService.IsUpdaterStarted())
            {
                ErrorMessageHandlingService.Invoke(Localizer["updater_does_not_started"].Value);
            }
            else
            {
                // Started on a pool thread without waiting, so this handler returns at once; the
                // cast below requires AuthenticationStateProvider to be a CustomAuthStateProvider.
                _ = Task.Run(UpdaterService.StartUpdate);
                ((CustomAuthStateProvider)AuthenticationStateProvider).MakeUserAnonymous();
            }
        }

        protected void ShowPasswordPopup()
        {
            ShowForgotPasswordPopup = true;
            StateHasChanged();
        }

        protected async void ValidateUpdates()
        {
            // The popup appears only when an update is available; otherwise nothing changes.
            bool isUpdateAvailable = await UpdaterService.CheckUpdateAvailable();
            if (isUpdateAvailable)
            {
                ShowUpdateAvailablePopup = true;
                StateHasChanged();
            }
        }

        protected async Task RestoreData(bool answer)
        {
			if (answer)
            {
                // The move request goes first; RestoringStatusChanged then shows progress, and
                // because it returns at its first await, Close runs while polling continues.
                await SystemService.MoveFromSqLiteToMsSql();
                RestoringStatusChanged();
			}

			Close();
        }

        public void Dispose()
        {
            // Removes the same method groups that OnInitializedAsync subscribed.
            AppState.UpdatingStatusChanged -= UpdatingStatusChanged;
            AppState.AppStateStatusChanged -= RestoringStatusChanged;
            Interceptor.DisposeEvent();
        }
    }
}
