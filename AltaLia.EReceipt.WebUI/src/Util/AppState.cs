using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;

namespace AltaLia.EReceipt.WebUI.Util
{
    /// <summary>
    /// State the UI parts share: the chosen company, the update flag, and the hooks through which the
    /// services tell the components of a change.
    /// </summary>
    public static class AppState
    {
        public static CompanyEntity SelectedCompany { get; private set; }

        private static bool _updatingStatus;

        /// <summary>Whether an update runs; each change is told to the UpdatingStatusChanged listeners.</summary>
        public static bool UpdatingStatus
        {
            get => _updatingStatus;
            set
            {
                _updatingStatus = value;
                UpdatingStatusChanged?.Invoke(value);
            }
        }

        public static Func<Task> OnChangeCompaniesList;

        public static Func<Task> OnChangeSelectedCompany;

        public static Action<TokenModel> SetUserOnRender;

        public static Action InactiveUser;

        public static Action AppStateStatusChanged;

        public static Action<bool> UpdatingStatusChanged;

        public static void SetCurrentCompany(CompanyEntity company)
        {
            SelectedCompany = company;
            OnChangeSelectedCompany?.Invoke();
        }
    }
}
