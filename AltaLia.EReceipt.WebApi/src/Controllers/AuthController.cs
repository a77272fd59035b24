/*
 * Authenticates users over HTTP and binds cashier users to a fiscal registrar instance held in
 * FiscalServiceFactory. Login checks the account, password and licence, then either reuses the
 * live registrar for the chosen fiscal number, takes it over for a chief cashier, or builds a new
 * one from the user's private key. UILogin may sync an administrator account from the licence
 * server and may start a background data restore. Logout tears down the request's registrar, and
 * Refresh reissues a token. Helpers record failures in ModelState and return null or false, so the
 * calling action can return BadRequest(ModelState); Login and UILogin both refuse requests while
 * ApiState.ActionInProgress is set.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Enums;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.Utils;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Dto.Enums;
using Newtonsoft.Json;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.Models;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    /// <summary>
    /// Each action's TokenAuthorizationFilter attribute says whether the call adds or updates,
    /// validates, or deletes the stored token around the action.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class AuthController : BaseController
    {
        private readonly LicenseValidator _licenseValidator;
        private readonly LicenseService _licenseService;

        private readonly UserManager<AppIdentityUser> _userManager;
        private readonly UsersExtraService _usersExtraService;
        private readonly PrivateKeysService _privateKeysService;
        private readonly RestoreService _restoreService;
        private readonly IPrroStorage _prroStorage;
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// JwtTokenService and FiscalServiceFactory go to the base controller, which exposes them
        /// as the JwtTokenService and FiscalServiceFactory properties used below; the other
        /// services are kept in fields.
        /// </summary>
        public AuthController(
            UserManager<AppIdentityUser> userManager,
            FiscalServiceFactory fiscalServiceFactory,
            JwtTokenService jwtTokenService,
            LicenseValidator licenseValidator,
            LicenseService licenseService,
            UsersExtraService usersExtraService,
            RestoreService restoreService,
            PrivateKeysService privateKeysService,
            IPrroStorage prroStorage,
            ILoggerService loggerService
        ) : base(jwtTokenService, fiscalServiceFactory)
        {
            _userManager = userManager;
            _licenseValidator = licenseValidator;
            _licenseService = licenseService;
            _usersExtraService = usersExtraService;
            _restoreService = restoreService;
            _privateKeysService = privateKeysService;
            _prroStorage = prroStorage;
            _loggerService = loggerService;
        }

        /// <summary>
        /// Steps run in a fixed order: restore guard, user lookup, password, licence, role split,
        /// fiscal number, live registrar reuse or takeover, open-shift check, then registrar
        /// creation. Only cashier users reach the fiscal steps, and their token carries the fiscal
        /// number and the chief cashier flag.
        /// </summary>
        [HttpPost("Login")]
        [AllowAnonymous]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.AddOrUpdateToken)]
        public async Task<IActionResult> Login([FromBody] UserLoginModel requestData)
        {
            // A null user name is logged as an empty string.
            string message = requestData.UserName ?? "";
            _loggerService.Log(message, LogLevel.Debug);

            if (ApiState.ActionInProgress)
            {
                message = "відбувається відновлення даних";
                _loggerService.Log(message, LogLevel.Error);

                ModelState.AddModelError("RestoringData", "Зачекайте відбувається відновлення даних");

                return BadRequest(ModelState);
            }

            AppIdentityUser user = await _userManager.FindByNameAsync(requestData.UserName);
            // An inactive account gets the same "not found" error as a missing one.
            if (user is null || !user.IsActive)
            {
                message = requestData.UserName + " - Користувача не знайдено";
                _loggerService.Log(message, LogLevel.Error);

                ModelState.AddModelError("UserNotFound", "Користувача не знайдено");

                return BadRequest(ModelState);
            }

            message = $"знайдено користувача: " +
                $"UserName {user.UserName}, Id {user.Id}, Role {user.Role}";
            _loggerService.Log(message, LogLevel.Debug);

            _loggerService.Log("перевірка пароля", LogLevel.Debug);
            bool isValidPassword = await _userManager.CheckPasswordAsync(user, requestData.Password);
            if (!isValidPassword)
            {
                _loggerService.Log("Невірний пароль", LogLevel.Error);

                ModelState.AddModelError("UserNotFound", "Введений пароль не вірний");
                return BadRequest(ModelState);
            }

            _loggerService.Log("перевірка статусу ліцензії", LogLevel.Debug);
            // Administrator (main) and support users skip the licence check. Every other user is expected to have
            // a CompanyId, and .Value throws if it is null.
            bool isMainUser = user.Role == RoleType.Admin || user.Role == RoleType.Support;
            if (!isMainUser && !await IsValidLicenseStatus(user.CompanyId.Value))
            {
                message = requestData.UserName + " - Невалідний статус ліцензії";
                _loggerService.Log(message, LogLevel.Error);

                // IsValidLicenseStatus has already added the matching error to ModelState for each
                // of the three rejected statuses.
                return BadRequest(ModelState);
            }

            _loggerService.Log("авторизація користувача згідно його ролі", LogLevel.Debug);
            // Non-cashier users get a token with no fiscal number and the chief cashier flag
            // false, and no registrar is touched.
            bool isCashierUser = user.IsCashierUser();
            if (!isCashierUser)
            {
                TokenModel token = JwtTokenService.GetAuthToken(user, null, false);
                return Ok(token);
            }


            _loggerService.Log("перевірка наявності фіскального реєстратора", LogLevel.Debug);
            // A fiscal number in the request overrides the user's default. For example, a request
            // without PrroFiscalNumber from a user whose DefaultFiscalNumber is 42 uses 42, and it
            // fails only when both are null.
            var currentPrroFiscalNumber = requestData.PrroFiscalNumber ?? user.DefaultFiscalNumber;
            if (currentPrroFiscalNumber == null)
            {
                _loggerService.Log("Не встановлено номер фіскального реєстратора", LogLevel.Error);

                ModelState.AddModelError("IncorrectDefaultPrroFiscalNumber", "Номер фіскального реестратора за замовчуванням не встановлено");
                return BadRequest(ModelState);
            }

            message = "перевірка наявності активного фіскального реєстратора";
            _loggerService.Log(message, LogLevel.Debug);
            // Get returns the live registrar for this fiscal number, or null when none has been
            // created.
            IProgramRegistrar activeRegistrar = FiscalServiceFactory.Get(currentPrroFiscalNumber);
            // This branch runs only for a live instance whose UserId parses as a Guid. Otherwise
            // control falls through to the shift check and creation, which also discards any such
            // instance.
            if (activeRegistrar is not null &&
                Guid.TryParse(activeRegistrar.UserId, out Guid activeRegistrarUserId))
            {
                string registrarJson = JsonConvert.SerializeObject(activeRegistrar, Formatting.Indented);
                message = $"знайдено активний фіскальний реєстратор: \n{registrarJson}";
                _loggerService.Log(message, LogLevel.Debug);

                // The terminal counts as busy only when both the owner id and the key serial
                // differ. The same user, or another user holding the same key serial, reuses the
                // live instance without rebuilding it.
                bool isCheckoutInUse = (activeRegistrarUserId != user.Id &&
                    activeRegistrar.PrivateKeySerialNumber != user.PrivateKeySerialNumber);
                if (isCheckoutInUse)
                {
                    // Chief cashier status comes from the stored business unit for the user's key
                    // serial and this fiscal number, not from the live registrar.
                    bool isChiefCashier = await IsChiefCashier(user, currentPrroFiscalNumber.Value);
                    if (isChiefCashier)
                    {
                        _loggerService.Log("користувач є головним касиром", LogLevel.Debug);

                        // A chief cashier takes the terminal over: the current registrar is logged
                        // out and removed, then rebuilt for this user. If no private key is found
                        // this returns null, and the login is rejected with the error already set.
                        activeRegistrar = await CreateFiscalServerService(user, currentPrroFiscalNumber.Value, activeRegistrar);
                        if (activeRegistrar is null) return BadRequest(ModelState);

                        isCheckoutInUse = false;
                    }
                }

                if (!isCheckoutInUse)
                {
                    // On reuse this flag comes from the existing instance's business unit; after a
                    // takeover it comes from the newly created one.
                    bool isChefCashier = activeRegistrar.CurrentBusinessUnit.ChiefCashier;
                    TokenModel token = JwtTokenService.GetAuthToken(user, currentPrroFiscalNumber, isChefCashier);

                    return Ok(token);
                }

                // The current owner is loaded only so its name can appear in the log.
                AppIdentityUser registrarUser = await _userManager.FindByIdAsync(activeRegistrar.UserId);
                message = $"Касове місце наразі використовує інший користувач - {registrarUser.UserName}";
                _loggerService.Log(message, LogLevel.Error);

                ModelState.AddModelError("CheckoutInUse", "Касове місце наразі використовує інший користувач");
                return BadRequest(ModelState);
            }


            _loggerService.Log("перевірка наявності відкритої зміни", LogLevel.Debug);
            // The open-shift check applies only when storage is the SQLite implementation, which
            // must be scoped to the user's company first. A shift already open on the same fiscal
            // number does not block login; one on a different number does.
            if (_prroStorage is PrroSqLiteStorage sqLiteStorage)
            {
                sqLiteStorage.SetCompanyId(user.CompanyId.ToString());
                var alreadyOpenedShift = await sqLiteStorage.GetShiftByUserId(user.Id);
                if (alreadyOpenedShift is not null
                    && currentPrroFiscalNumber != alreadyOpenedShift.PrroFiscalNumber)
                {
                    message = $" Даний користувач вже відкрив зміну" +
                        $"на іншому касовому місці (ID зміни: {alreadyOpenedShift.ShiftId})";
                    _loggerService.Log(message, LogLevel.Error);

                    ModelState.AddModelError("UserShiftIsAlreadyOpen", "Даний користувач вже відкрив зміну на іншому касовому місці");
                    return BadRequest(ModelState);
                }
            }


            _loggerService.Log("створення сервісу фіскального реєстратора", LogLevel.Debug);
            // Here activeRegistrar is either null or an instance whose UserId did not parse.
            // CreateFiscalServerService logs out and removes such an instance before building the
            // new one.
            IProgramRegistrar registrar = await CreateFiscalServerService(
                user, currentPrroFiscalNumber.Value, activeRegistrar);

            if (registrar is null)
            {
                _loggerService.Log("AuthController.Login: - Не вдалося створити сервіс фіскального реєстратора", LogLevel.Error);
                return BadRequest(ModelState);
            }

            _loggerService.Log("оновлення та збереження даних користувача", LogLevel.Debug);
            // The bound fiscal number is saved on the user; Logout clears it again only when the
            // shift is closed.
            user.ProgramRegistrarFiscalNumber = registrar.CurrentRegistrarInfo.FiscalNumber;
            await _userManager.UpdateAsync(user);

            _loggerService.Log("створення та збереження токену", LogLevel.Debug);
            TokenModel authToken = JwtTokenService.GetAuthToken(user, currentPrroFiscalNumber, registrar.CurrentBusinessUnit.ChiefCashier);
            return Ok(authToken);
        }

        /// <summary>
        /// Anonymous polling endpoint, hidden from API docs, that reports restore progress from the
        /// static ApiState.
        /// </summary>
        [HttpGet("GetApiState")]
        [AllowAnonymous]
        [Microsoft.AspNetCore.Mvc.ApiExplorerSettings(IgnoreApi = true)]
        public IActionResult GetApiState()
        {
            return Ok(new ApiStateModel()
            {
                InProgress = ApiState.ActionInProgress,
                Message = ApiState.Message,
                Percent = ApiState.Percent
            });
        }

        /// <summary>
        /// UILogin is the administrator/UI sign-in. It issues a token without a fiscal registrar
        /// and may start a data restore instead of logging in.
        /// </summary>
        [HttpPost("UILogin")]
        [AllowAnonymous]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.AddOrUpdateToken)]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> UILogin([FromBody] UserUILoginModel requestData)
        {
            if (ApiState.ActionInProgress)
            {
                ModelState.AddModelError("RestoringData", "Зачекайте відбувається відновлення даних");
                return BadRequest(ModelState);
            }

            AppIdentityUser user = await _userManager.FindByNameAsync(requestData.UserName);
            // Unknown names and existing Admin accounts both go through the licence server, so an
            // admin's local record is refreshed on every UI login.
            if (user is null || user.Role == RoleType.Admin)
            {
                user = await GetAndSaveUserFromServer(requestData, user);

                // The helper adds a ModelState error on each path where it returns null.
                if (user is null || !user.IsActive) return BadRequest(ModelState);
            }
            else if (!user.IsActive)
            {
                ModelState.AddModelError("InactiveUser", "Користувач неактивний");
                return BadRequest(ModelState);
            }

            // The password is always checked locally. The server path has just reset the local
            // password to the one entered, so a server-accepted login passes here.
            bool isValidPassword = await _userManager.CheckPasswordAsync(user, requestData.Password);
            if (!isValidPassword)
            {
                ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
                return BadRequest(ModelState);
            }

            // A restore starts only when one is needed and at least one of the two source checks
            // reports true.
            bool isNeedToRestoreData = await _restoreService.IsNeedToRestoreData();
            bool isNeedToRestoreFrom4HiPOS = _restoreService.IsNeedToRestoreFrom4HiPOS();
            bool isNeedToRestoreFrom3HiPOS = _restoreService.IsNeedToRestoreFrom3HiPOS();
            
            if (isNeedToRestoreData && (isNeedToRestoreFrom4HiPOS || isNeedToRestoreFrom3HiPOS))
            {
                // The restore runs without being awaited. This request returns the RestoringData
                // error at once, and later logins are refused while ApiState.ActionInProgress is
                // set; GetApiState reports progress.
                _ = Task.Run(_restoreService.RestoreData);

                ModelState.AddModelError("RestoringData", "Зачекайте відбувається відновлення даних");
                return BadRequest(ModelState);
            }

            var token = JwtTokenService.GetAuthToken(user, null, false);

            return Ok(token);
        }

        /// <summary>
        /// Logout works with or without a registrar on the request; the token itself is removed by
        /// the DeleteToken filter action.
        /// </summary>
        [HttpPost("Logout")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken,
                                  TokenAuthorizationFilter.Action.DeleteToken)]
        public async Task<IActionResult> Logout()
        {
            if (Registrar is not null)
            {
                // The shift state is read first because the instance is logged out and removed
                // from the factory next.
                ShiftState shiftState = Registrar.GetCurrentState().CurrentShiftState;

                Registrar.Logout();

                // The factory removes this instance by its instance id, while
                // CreateFiscalServerService removes by fiscal number.
                long instanceId = FiscalServiceFactory.GetInstanceId(Registrar);
                FiscalServiceFactory.Delete(instanceId);

                // Only a closed shift releases the user's fiscal number binding. With a shift
                // still open, ProgramRegistrarFiscalNumber stays on the user record.
                if (shiftState == ShiftState.Closed)
                {
                    var id = GetUserId(Request);
                    var user = await _userManager.FindByIdAsync(id);
                    user.ProgramRegistrarFiscalNumber = null;
                    await _userManager.UpdateAsync(user);
                }
            }

            // Every cookie sent with the request is expired in the response, whatever its name.
            var cookies = Request.Cookies.Keys;
            foreach (var cookiesKey in cookies) Response.Cookies.Delete(cookiesKey);


            return NoContent();
        }

        /// <summary>
        /// Reissues a token for the bearer's user, keeping the registrar instance id and the chief
        /// cashier role from the current token.
        /// </summary>
        [HttpGet("Refresh/{refreshToken}")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.AddOrUpdateToken)]
        public async Task<IActionResult> Refresh(string refreshToken)
        {
            var tokenData = GetUserInfo(Request);
            var user = await _userManager.FindByIdAsync(tokenData.Id.ToString());

            // The refresh token is the jti of the bearer token, which must also still pass
            // authorization (so it is unexpired).
            var ifValidRefreshTokenRequest = user is not null && refreshToken == tokenData.RefreshToken;

            // The chief cashier flag is rebuilt by comparing the token's role name, so a chief
            // cashier stays one across refreshes.
            return ifValidRefreshTokenRequest
                ? Ok(JwtTokenService.GetAuthToken(user, tokenData.InstanceId, tokenData.RoleName == AppDefaultAuthorization.ChiefCashierRoleName))
                : BadRequest("Refresh token is not valid");
        }

        /// <summary>
        /// Builds a registrar for the user and fiscal number, first logging out and removing any
        /// instance passed in. It returns null with a PrivateKeyNotFound error when the user has no
        /// key, otherwise whatever FiscalServiceFactory.CreateNew returns.
        /// </summary>
        private async Task<IProgramRegistrar> CreateFiscalServerService(
            AppIdentityUser user,
            long prroFiscalNumber,
            IProgramRegistrar activeRegistrar = null
        )
        {
            string message = $"{nameof(AuthController)}.{nameof(CreateFiscalServerService)}: " +
                $"створення сервісу фіскального рестратора з номером {prroFiscalNumber}";
            _loggerService.Log(message, LogLevel.Debug);

            _loggerService.Log($"{nameof(AuthController)}.{nameof(CreateFiscalServerService)}: " +
                $"перевірка наявності активного рестратора", LogLevel.Debug);
            if (activeRegistrar is not null)
            {
                _loggerService.Log($"{nameof(AuthController)}.{nameof(CreateFiscalServerService)}: " +
                    $"видалення активного рестратора", LogLevel.Debug);

                activeRegistrar.Logout();
                FiscalServiceFactory.Delete(prroFiscalNumber);
            }

            _loggerService.Log($"{nameof(AuthController)}.{nameof(CreateFiscalServerService)}: " +
                $"отримання даних приватного ключа", LogLevel.Debug);
            // The key is looked up by user id and the company id as a string.
            var privateKey = await _privateKeysService.GetByUser(user.Id, user.CompanyId.ToString());
            if (privateKey is null)
            {
                _loggerService.Log($"{nameof(AuthController)}.{nameof(CreateFiscalServerService)}: " +
                    $"ключ не знайдено", LogLevel.Error);

                ModelState.AddModelError("PrivateKeyNotFound", "Ключ підпису не знайдений");
                return null;
            }

            _loggerService.Log($"{nameof(AuthController)}.{nameof(CreateFiscalServerService)}: " +
                $"ініціалізація параметрів рестратора: ", LogLevel.Debug);
            InternalProgramRegistrarInitParameters programRegistrarParams = new()
            {
                FiscalNumber = prroFiscalNumber,
                PrivateKey = privateKey,
                TaxDefinition = user.TaxDefinitions,
                CompanyId = user.CompanyId.ToString(),
                User = user
            };
            // Only the fiscal number and company id are serialized to the log; the key and user
            // objects are left out of the anonymous object.
            _loggerService.Log(JsonConvert.SerializeObject(new
            {
                programRegistrarParams.FiscalNumber,
                programRegistrarParams.CompanyId
            }, Formatting.Indented) ?? "", LogLevel.Debug);

            _loggerService.Log($"{nameof(AuthController)}.{nameof(CreateFiscalServerService)}: " +
                $"ініціалізація даних фіскального рестратора", LogLevel.Debug);

            return await FiscalServiceFactory.CreateNew(programRegistrarParams);
        }

        /// <summary>
        /// Passes when there is no local admin yet; otherwise the local admin's ClientId must equal
        /// the licence server client id. For example, a local admin with ClientId 7 and a server
        /// client with id 9 gives false.
        /// </summary>
        private async Task<bool> IsLocalAdminValid(int licenseManagerClientId, AppIdentityUser localAdmin)
        {
            return localAdmin is not null
                ? localAdmin.ClientId == licenseManagerClientId
                : true;
        }

        /// <summary>
        /// Syncs a UI login against the licence server. When the server has no match it returns the
        /// given user unchanged. Otherwise it resolves the one local admin, rejects a different
        /// client, then creates or updates that admin with the server's name, email and active flag
        /// and the entered password. Each failure adds a ModelState error and returns null.
        /// </summary>
        private async Task<AppIdentityUser> GetAndSaveUserFromServer(UserUILoginModel loginModel,
                                                                         AppIdentityUser user)
        {
            var client = await _licenseService.GetClientByLoginData(loginModel.UserName, loginModel.Password);
            if (client is null)
            {
                // With an existing local user, a server miss is not an error, and the local
                // password check in UILogin decides.
                if (user is null) ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
                return user;
            }

            // When the name is unknown locally, the existing admin record is used, so a changed
            // email on the server updates that record instead of adding a second admin.
            user ??= await _usersExtraService.GetAdminUser();

            if (!await IsLocalAdminValid(client.Id, user))
            {
                ModelState.AddModelError("IncorrectAdminLogin", "Вже зареестрований інший адміністратор");
                return null;
            }

            if (user is null)
            {
                // A new admin account is created with the entered password and takes its active
                // flag from the server.
                user = new AppIdentityUser()
                {
                    UserName = client.Email,
                    FirstName = client.FirstName,
                    LastName = client.LastName,
                    Role = RoleType.Admin,
                    ClientId = client.Id,
                    IsActive = client.IsActive
                };

                var result = await _userManager.CreateAsync(user, loginModel.Password);
                if (!result.Succeeded)
                {
                    ModelState.AddModelError("UserNotSaved", "Помилка збереження користувача");
                    return null;
                }
            }
            else
            {
                user.FirstName = client.FirstName;
                user.LastName = client.LastName;
                user.UserName = client.Email;
                user.IsActive = client.IsActive;

                var result = await _userManager.UpdateAsync(user);
                if (!result.Succeeded)
                {
                    ModelState.AddModelError("UserNotSaved", "Помилка збереження користувача");
                    return null;
                }

                // The local password is overwritten through a reset token so it matches the
                // credentials the server just accepted.
                var token = await _userManager.GeneratePasswordResetTokenAsync(user);
                var isPasswordReseted = await _userManager.ResetPasswordAsync(user, token, loginModel.Password);
                if (!isPasswordReseted.Succeeded)
                {
                    ModelState.AddModelError("UserUpdateError", "Помилка оновлення користувача");
                    return null;
                }
            }

            // The inactive check comes after saving, so IsActive = false is stored locally before
            // the login is rejected.
            if (!client.IsActive)
            {
                ModelState.AddModelError("UnactiveAdmin", "Адміністратор не активний");
                return null;
            }

            // This reloads by the name just saved, which is client.Email.
            return await _userManager.FindByNameAsync(client.Email);
        }

        /// <summary>
        /// Loads the business units linked to the user's key serial in the user's company, picks
        /// the one containing this fiscal number, and returns its ChiefCashier flag; no match gives
        /// false.
        /// </summary>
        private async Task<bool> IsChiefCashier(AppIdentityUser user, long fiscalNumber)
        {
            _prroStorage.SetCompanyId(user.CompanyId.ToString());
            var businessUnits = await _prroStorage.GetBusinessUnitByPrivateKeySerialNumber(
                user.PrivateKeySerialNumber);
            var (selectedBusinessUnit, _) = businessUnits.ToList().FindBusinessUnitAndRegistrar(fiscalNumber);

            return selectedBusinessUnit?.ChiefCashier ?? false;
        }

        /// <summary>
        /// Maps the validator's result to ModelState errors: expired date, invalid hardware id and
        /// invalid licence give false with their own error key. Any other status passes.
        /// </summary>
        private async Task<bool> IsValidLicenseStatus(Guid companyId)
        {
            LicenseStatus licenseStatus = await _licenseValidator.ValidateLicense(companyId);
            switch (licenseStatus)
            {
                case LicenseStatus.DateExpared:
                    ModelState.AddModelError("LicenseExpared", "Термін ліцензії закінчився");
                    return false;
                case LicenseStatus.HardwareIdInvalid:
                    ModelState.AddModelError("LicenseHardwareIdInvalid", "Некоректний ідентифікатор ліцензії");
                    return false;
                case LicenseStatus.InvalidLicense:
                    ModelState.AddModelError("LicenseInvalid", "Ліцензія не валідна");
                    return false;

                default: return true;
            }
        }
    }
}
