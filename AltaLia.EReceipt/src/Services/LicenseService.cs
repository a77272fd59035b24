/*
 * Builds request models from local data and passes them to LicenseHttpService. That data is the
 * EDRPOU, hardware ids from HardwareIdGenerator and a session id from the session helper. The
 * session id is set up lazily: the first GetSessionId call initialises the helper with the system
 * hardware id and the client id and then polls until it reports ready. Hardware ids are either
 * system-wide or keyed by EDRPOU, and each method picks the variant the server call expects.
 * SaveLicense is the only member that touches disk.
 */
using AltaLia.EReceipt.Services.HttpService;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;
using AltaLia.HardwareId;
using AltaLia.License.SharedModels;
using AltaLia.License.Validator.Interfaces;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Services
{
    public class LicenseService  
    {
        private readonly LicenseHttpService _httpService;
        private readonly ISessionHelperService _sessionHelperService;
        private readonly UsersExtraService _usersExtraService;

        public LicenseService(LicenseHttpService licenseHttpService,ISessionHelperService sessionHelperService,UsersExtraService usersExtraService)
        {
            _httpService = licenseHttpService;
            _sessionHelperService = sessionHelperService;
            _usersExtraService = usersExtraService;
        }

        /// <summary>
        /// Makes two server calls in order: the license is requested only after company creation
        /// succeeds. Returns null if either step fails, which CompaniesService turns into an
        /// exception.
        /// </summary>
        public async Task<string> CreateCompanyAndLicense(string companyName, string edrpou, int clientId,string companyContactInfo, DateTime? dateTo = null)
        {
            var companyModel = new CreateCompanyModel()
            {
                CompanyName = companyName,
                EDRPOU = edrpou,
                ClientId = clientId,
                ContactInfo = companyContactInfo
            };
            
            var isCreated = await _httpService.CreateCompany(companyModel);
            if (!isCreated)
                return null;

            var licenseModel = new CreateLicenseModel()
            {
                CheckOutCount = 2,
                EDRPOU = edrpou,
                LicenseIdentifier = GetHardwareId(edrpou),
                DateTo = dateTo

            };

            var license = await _httpService.CreateLicense(licenseModel);
            return license?.Token;
        }

        /// <summary>
        /// Sends the requested checkout count together with the EDRPOU-specific hardware id and
        /// returns the server's success flag.
        /// </summary>
        public async Task<bool> CreateLicenseInvoice(string edrpou, int checkoutCount)
        {
            var licenseModel = new RequestLicenseModel()
            {
                CheckOutCount = checkoutCount,
                HardwareId = GetHardwareId(edrpou)
            };
            return await _httpService.UpdateLicense(licenseModel);

        }

        public string SaveLicense(string token, string edrpou)
        {
            // The file name is license_{edrpou}.lic in the application base directory, e.g. EDRPOU
            // 12345678 gives license_12345678.lic; WriteAllText overwrites an existing file, and
            // IO exceptions propagate to the caller.
            var licPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"license_{edrpou}.lic");

            File.WriteAllText(licPath, token);

            return licPath;
        }

        public async Task<bool> IsActiveCheckoutInCurrentDevice(long fiscalNumber, string edrpou)
        {
            var sessionId = GetSessionId();
            return await _httpService.IsActiveCheckoutInCurrentDevice(sessionId, fiscalNumber, edrpou);
        }

        public async Task<CheckOutStatusModel> ChangeCheckOutStatus(bool isActive, long fiscalNumber, string edrpou)
        {
            var sessionId = GetSessionId();
            // The session id, not the machine hardware id, is sent as DeviceHardwareId, so the
            // checkout status is tied to this session; isActive picks SetActive or SetInactive.
            var changeCheckoutStatusModel = new ChangeCheckOutStatusModel
            {
                FiscalNumber = fiscalNumber,
                DeviceHardwareId = sessionId,
                Edrpou = edrpou
            };
            CheckOutStatusModel status = null;
            if (isActive)
                status = await _httpService.SetActive(changeCheckoutStatusModel);
            else
                status = await _httpService.SetInactive(changeCheckoutStatusModel);
            return status;
        }

        public async Task<int> CreateOrUpdateClient(CreateClientModel createClientModel)
        {
            return await _httpService.CreateOrUpdateClient(createClientModel);
        }

        public async Task<ClientResponseModel> GetClientByLoginData(string userName, string password)
        {
            return await _httpService.GetClientByLoginData(new GetClientModel()
            {
                Email = userName,
                PasswordHash = PasswordHashUtils.GetHash(Encoding.UTF8.GetBytes(password)),
            });
        }
        public async Task<bool> GetIsEmailConfirmed(int clientId)
        {
            return await _httpService.GetIsEmailConfirmed(clientId.ToString());
        }

        public async Task<bool> ChangeEmailAddress(ChangeEmailModel changeEmailModel)
        {
            return await _httpService.ChangeEmailAddress(changeEmailModel);
        }

        public async Task<bool> ResetPassword(string email)
        {
            return await _httpService.ResetPassword(email);
        }

        public async Task<bool> ChangeHardwareId()
        {
            return await _httpService.ChangeHardwareId(new ChangeLicense()
            {
                OldHardwareId = GetHardwareId(isOldHardwareId: true),
                NewHardwareId = GetSessionId()
            });
        }
        public async Task<bool> ChangeCompanyId(string edrpou)
        {
            return await _httpService.ChangeCompanyId(new ChangeCompanyId()
            {
                EDRPOU = edrpou,
                HardwareId = GetHardwareId(edrpou)
            });
        }

        public async Task<bool> ChangeCompanyName(string name, string edrpou)
        {
            return await _httpService.ChangeCompanyName(new ChangeCompanyName()
            {
                Name = name,
                Edrpou = edrpou,
            });
        }

        /// <summary>
        /// Returns the cached id once the helper is initialised; otherwise it runs initialisation
        /// synchronously, blocking the caller until Init and the polling wait finish. If polling
        /// gives up, whatever SessionId holds is returned.
        /// </summary>
        public string GetSessionId()
        {
            if (_sessionHelperService.IsAlreadyInit)
                return _sessionHelperService.SessionId;

            InitSessionHelperService().GetAwaiter().GetResult();

            return _sessionHelperService.SessionId;
        }

        /// <summary>
        /// A null EDRPOU or isOldHardwareId set to true both give the system-wide id, so
        /// GetHardwareId() and GetHardwareId("x", true) return the same value; any other EDRPOU
        /// gives an id derived from it.
        /// </summary>
        public string GetHardwareId(string edrpou = null, bool isOldHardwareId = false)
        {
            HardwareIdGenerator generator = new HardwareIdGenerator();
            if (edrpou == null || isOldHardwareId)
                return generator.GetHardwareId(DeviceType.System, null);
            
            return generator.GetHardwareId(edrpou);
        }

        private async Task InitSessionHelperService()
        {
            var hardwareId = GetHardwareId();
            var clientId = await _usersExtraService.GetClientId();
            // Initialises with the system-wide hardware id, the stored client id and
            // LicenseIssueType.Local, then waits because readiness is reported through
            // IsAlreadyInit.
            await _sessionHelperService.Init(clientId, LicenseIssueType.Local, hardwareId);
            await WaitSessionServiceInitialized();
        }

        /// <summary>
        /// Polls with doubling delays of 1, 2, 4 … 512 s, at most 10 times or 1023 s in total, and
        /// stops as soon as IsAlreadyInit is true; it ends silently if the helper never becomes
        /// ready.
        /// </summary>
        private async Task WaitSessionServiceInitialized()
        {
            var timeSpan = 1;
            var iterationCount = 0;
            while (!_sessionHelperService.IsAlreadyInit && iterationCount < 10)
            {
                await Task.Delay(TimeSpan.FromSeconds(timeSpan));
                iterationCount++;
                timeSpan *= 2;
            }
        }
    }
}
