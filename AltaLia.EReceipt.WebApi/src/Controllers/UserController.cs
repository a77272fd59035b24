/*
 * Exposes an HTTP API for the local user accounts of the receipt service: cashier, manager and
 * admin records kept by ASP.NET Core Identity, plus the single client (admin) account that is
 * mirrored in a remote license service. Endpoints look users up through UserManager or
 * UsersExtraService, check related data such as private keys or store settings, and return
 * localized errors through ModelState as 400 responses. Admin changes go to the license service
 * first and to the local store second, both keyed by the client id from UsersExtraService, where 0
 * means no client. Client creation can instead start a background data restore. Certificate
 * helpers turn a stored private key into a prefilled cashier form or a list of business units from
 * the program registrar.
 */
using UserExtended = AltaLia.EReceipt.DataAccess.Identity.AppIdentityUser;
using NickBuhro.Translit;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Client;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using System.Text;
using System.Text.RegularExpressions;
using AltaLia.Prro.Core.Services;
using AltaLia.EReceipt.Utils;

namespace AltaLia.EReceipt.WebApi.Controllers;

[Route("api/[controller]")]
[ApiController]
public class UserController : BaseController
{
    /// <summary>
    /// Identity store for AppIdentityUser records, aliased here as UserExtended; every lookup,
    /// create, update, delete and password operation in this controller goes through it.
    /// </summary>
    private readonly UserManager<UserExtended> _userManager;
    private readonly PrivateKeysService _privateKeysService;
    private readonly UsersExtraService _usersExtraService;
    private readonly StoreSettingsStorage _storeSettingsService;
    private readonly LicenseService _licenseService;
    private readonly RestoreService _restoreService;
    /// <summary>
    /// Used only by GetBusinessUnits, which logs in with a stored key before asking it for data.
    /// </summary>
    private readonly IProgramRegistrar _programRegistrar;

    /// <summary>
    /// JwtTokenService and FiscalServiceFactory go to BaseController; Update later reaches the
    /// factory through the inherited FiscalServiceFactory member.
    /// </summary>
    public UserController(UserManager<UserExtended> userManager,
        PrivateKeysService privateKeysService,
        JwtTokenService jwtTokenService,
        UsersExtraService usersExtraService,
        StoreSettingsStorage storeSettingsService,
        RestoreService backupService,
        LicenseService licenseService,
        IProgramRegistrar programRegistrar,
        FiscalServiceFactory fiscalServiceFactory) : base(jwtTokenService, fiscalServiceFactory)
    {
        _storeSettingsService = storeSettingsService;
        _userManager = userManager;
        _privateKeysService = privateKeysService;
        _usersExtraService = usersExtraService;
        _licenseService = licenseService;
        _programRegistrar = programRegistrar;
        // The RestoreService arrives as the parameter named backupService.
        _restoreService = backupService;
    }

    [HttpGet("Get/{userId:guid}")]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
    public async Task<IActionResult> Get(Guid userId)
    {
        // Identity looks users up by string id, so the route Guid is converted; an id that is not
        // a Guid fails the route constraint before this action runs.
        var user = await _userManager.FindByIdAsync(userId.ToString());

        if (user == null)
        {
            ModelState.AddModelError("UserNotFound", "Користувача не знайдено");

            return BadRequest(ModelState);
        }

        UserViewModel userModel = new()
        {
            Id = user.Id,
            CertificateId = user.PrivateKeySerialNumber,
            UserName = user.UserName,
            FirstName = user.FirstName,
            LastName = user.LastName,
            RoleName = user.RoleName,
            IsActive = user.IsActive,
            IsShiftOpen = user.IsShiftOpen,
            DefaultFiscalNumber = user.DefaultFiscalNumber,
            TaxSymbols = user.TaxDefinitions,
            TinName = user.TinName
        };

        return Ok(userModel);
    }

    [HttpGet("GetAll/{companyId}")]
    [ManagerAuthorize]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
    public async Task<IActionResult> GetAll(string companyId)
    {
        // Only a caller whose token role is exactly "ADMIN" also gets the admin account in the
        // list; everyone else sees only the other users.
        bool isNeedToIncludeAdmin = GetUserInfo(Request).RoleName == "ADMIN";
        // A null result from the service becomes an empty list, so the response is then an empty
        // JSON array rather than an error.
        List<UserExtended>? users = await _usersExtraService.GetAll(companyId.ToString(), isNeedToIncludeAdmin) ?? new();

        // This projection also fills CompanyId and IsManualOffline, which the single-user Get
        // response does not set.
        List<UserViewModel> userModels = users.Select(user =>
        {
            UserViewModel userModel = new()
            {
                Id = user.Id,
                CertificateId = user.PrivateKeySerialNumber,
                UserName = user.UserName,
                FirstName = user.FirstName,
                LastName = user.LastName,
                RoleName = user.RoleName,
                IsActive = user.IsActive,
                IsShiftOpen = user.IsShiftOpen,
                TinName = user.TinName,
                CompanyId = user.CompanyId?.ToString(),
                DefaultFiscalNumber = user.DefaultFiscalNumber,
                TaxSymbols = user.TaxDefinitions,
                IsManualOffline = user.IsManualOffline,
            };

            return userModel;
        }).ToList();
        return Ok(userModels);
    }

    [HttpPost("Create")]
    [ManagerAuthorize]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
    public async Task<IActionResult> Create([FromBody] CashierCreateModel requestData)
    {
        // User names must be unique; the check runs before any key lookup, so a taken name is
        // reported even when the key is also missing.
        var currentUser = await _userManager.FindByNameAsync(requestData.UserName);
        if (currentUser != null)
        {
            ModelState.AddModelError("UserAlreadyExist", "Користувач з іменем " + requestData.UserName + " вже існує");
            return BadRequest(ModelState);
        }

        // Only cashiers must point at an existing private key in the given company; for other
        // roles the serial number is stored without any check.
        if (requestData.Role == RoleType.Cashier)
        {
            var privateKeyEntity = await _privateKeysService.Get(requestData.PrivateKeySerialNumber, requestData.CompanyId.ToString());

            if (privateKeyEntity == null)
            {
                ModelState.AddModelError("PrivateKeyNotFound", "Ключ не знайдено");

                return BadRequest(ModelState);
            }
        }

        UserExtended user = new()
        {
            UserName = requestData.UserName,
            FirstName = requestData.FirstName,
            LastName = requestData.LastName,
            PrivateKeySerialNumber = requestData.PrivateKeySerialNumber,
            TaxDefinitions = requestData.TaxSymbols,
            TinName = requestData.TinName,
            CompanyId = requestData.CompanyId,
            DefaultFiscalNumber = requestData.DefaultFiscalNumber,
            Role = requestData.Role,
        };

        // CreateAsync hashes the password and applies Identity's password and user validators, so
        // a weak password makes this call fail rather than throw.
        var res = await this._userManager.CreateAsync(user, requestData.Password);

        if (res.Succeeded)
        {
            return NoContent();
        }

        foreach (var error in res.Errors)
        {
            // Each Identity error becomes a ModelState entry keyed "PrivateKey-" plus the error
            // code, e.g. "PrivateKey-PasswordTooShort".
            ModelState.AddModelError("PrivateKey" + "-" + error.Code, error.Code + " " + error.Description);
        }

        return BadRequest(ModelState);
    }

    [HttpDelete("Delete/{userId}")]
    [ManagerAuthorize]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> Delete(Guid userId)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());

        if (user == null)
        {
            ModelState.AddModelError("UserNotFound", "Користувача не знайдено");

            return BadRequest(ModelState);
        }

        // DeleteAsync removes the Identity record; the call makes no check for the user's role or
        // open shift.
        var res = await _userManager.DeleteAsync(user);

        if (res.Succeeded)
        {
            return NoContent();
        }

        foreach (IdentityError identityError in res.Errors)
        {
            ModelState.AddModelError(identityError.Code, identityError.Description);
        }

        return BadRequest(ModelState);
    }

    [HttpPatch("Update/{userId}")]
    [ManagerAuthorize]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
    public async Task<IActionResult> Update(Guid userId, [FromBody] UserUpdateModel requestData)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());

        if (user == null)
        {
            ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
            return BadRequest(ModelState);
        }

        // Name and password changes for the admin are pushed first to the license service client
        // found by the local client id; the admin's IsActive flag is left as it is here.
        if (user.Role == RoleType.Admin)
        {
            int clientIdInfo = await _usersExtraService.GetClientId();
            clientIdInfo = await _licenseService.CreateOrUpdateClient(new()
            {
                Id = clientIdInfo,
                FirstName = requestData.FirstName,
                LastName = requestData.LastName,
                PasswordHash = string.IsNullOrWhiteSpace(requestData.Password) ? null! : PasswordHashUtils.GetHash(Encoding.UTF8.GetBytes(requestData.Password!)),
                Email = requestData.UserName,
                IsNeedToSendConfirmationEmail = false
            });

            // The license service reports failure by returning 0 instead of a client id, and then
            // nothing is saved locally.
            if (clientIdInfo == 0)
            {
                ModelState.AddModelError("UpdateClientError", "Помилка оновлення клієнта");
                return BadRequest(ModelState);
            }
        }
        else
        {
            // Activating a user who has never had a key, with none supplied now, is refused unless
            // the user is a Manager or Support; Manager and Support accounts can be active without
            // a certificate.
            if (requestData.IsActive && !user.IsActive)
            {
                if (requestData.PrivateKeySerialNumber is null && user.PrivateKeySerialNumber is null && user.Role is not (RoleType.Manager or RoleType.Support))
                {
                    ModelState.AddModelError("UserNotHaveCertificate", "Користувач не має сертифікату");
                    return BadRequest(ModelState);
                }
            }
            user.IsActive = requestData.IsActive;
        }

        // Null request fields keep the stored values, so PATCH can send only what changes.
        user.UserName = requestData.UserName ?? user.UserName;

        user.LastName = requestData.LastName ?? user.LastName;
        user.FirstName = requestData.FirstName ?? user.FirstName;
        user.TaxDefinitions = requestData.TaxSymbols ?? user.TaxDefinitions;
        user.TinName = requestData.TinName ?? user.TinName;
        // Unlike the fields above, DefaultFiscalNumber is always copied, so a request that omits
        // it clears the stored value.
        user.DefaultFiscalNumber = requestData.DefaultFiscalNumber;

        // Keys are checked and assigned only for roles outside Admin, Manager and Support; for
        // those roles a supplied serial number is ignored.
        if (requestData.PrivateKeySerialNumber is not null && user.Role is not RoleType.Admin and not RoleType.Manager and not RoleType.Support)
        {
            // The key must belong to the user's own company, not to a company named in the
            // request.
            var certificate = await _privateKeysService.Get(requestData.PrivateKeySerialNumber, user.CompanyId.ToString());

            if (certificate == null)
            {
                ModelState.AddModelError("PrivateKeyNotFound", "Сертифікат не знайдено");
                return BadRequest(ModelState);
            }

            user.PrivateKeySerialNumber = requestData.PrivateKeySerialNumber;
        }

        // The profile is saved before the password step, so if the password reset below fails
        // these changes stay stored.
        var res = await _userManager.UpdateAsync(user);

        if (!res.Succeeded)
        {
            ModelState.AddModelError("UserUpdateError", "Помилка оновлення користувача");
            return BadRequest(ModelState);
        }

        // Once the save succeeds, a deactivated user's cached fiscal service is removed from the
        // factory under the user's registrar fiscal number.
        if (requestData.IsActive == false && user.ProgramRegistrarFiscalNumber != null)
            FiscalServiceFactory.Delete(user.ProgramRegistrarFiscalNumber.Value); // remove userFiscalService

        // No password, or one equal to the current one, needs no reset and ends the request here.
        bool hasPassword = string.IsNullOrWhiteSpace(requestData.Password) || await _userManager.CheckPasswordAsync(user, requestData.Password);
        if (hasPassword) return NoContent();

        // The new password is set through Identity's reset-token flow, which needs no old
        // password: a token is created and used right away.
        var token = await _userManager.GeneratePasswordResetTokenAsync(user);
        var isPasswordReseted = await _userManager.ResetPasswordAsync(user, token, requestData.Password!);

        if (isPasswordReseted.Succeeded)
        {
            return NoContent();
        }

        ModelState.AddModelError("UserUpdateError", "Помилка оновлення користувача");
        return BadRequest(ModelState);
    }

    /// <summary>
    /// This endpoint has no token or manager filter; it is reached while no client has been
    /// registered yet.
    /// </summary>
    [HttpPost("CreateClient")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> CreateClient([FromBody] CreateClientModel createClientModel)
    {
        // While a restore or similar long action is running, every client creation attempt is
        // turned away.
        if (ApiState.ActionInProgress)
        {
            ModelState.AddModelError("RestoringData", "Зачекайте відбувається відновлення даних");
            return BadRequest(ModelState);
        }

        bool isNeedToRestoreData = await _restoreService.IsNeedToRestoreData();
        bool isNeedToRestoreFrom4HiPOS = _restoreService.IsNeedToRestoreFrom4HiPOS();
        bool isNeedToRestoreFrom3HiPOS = _restoreService.IsNeedToRestoreFrom3HiPOS();
        // When restore data is found from either 4HiPOS or 3HiPOS, the restore runs in the
        // background without being awaited, and the caller gets a 400 asking it to wait and retry.
        if (isNeedToRestoreData && (isNeedToRestoreFrom4HiPOS || isNeedToRestoreFrom3HiPOS))
        {
            _ = Task.Run(() => _restoreService.RestoreData());
            ModelState.AddModelError("RestoringData", "Зачекайте відбувається відновлення даних");
            return BadRequest(ModelState);
        }

        var clientIdInfo = await _usersExtraService.GetClientId();
        // A nonzero local client id means a client is already registered, so a second one is
        // refused.
        if (clientIdInfo != 0)
        {
            ModelState.AddModelError("ClientAlreadyExist", "Помилка створення клієнта");
            return BadRequest(ModelState);
        }

        // The client is registered remotely first; the returned id, 0 on failure, becomes the
        // ClientId of the local admin, and a confirmation email is requested.
        var firstCertificateInfo = await _licenseService.CreateOrUpdateClient(new()
        {
            Email = createClientModel.Email,
            FirstName = createClientModel.FirstName,
            LastName = createClientModel.LastName,
            PasswordHash = PasswordHashUtils.GetHash(Encoding.UTF8.GetBytes(createClientModel.Password)),
            IsNeedToSendConfirmationEmail = true,
            Version = createClientModel.Version
        });

        if (firstCertificateInfo == 0)
        {
            ModelState.AddModelError("CreateClientError", "Помилка створення клієнта");
            return BadRequest(ModelState);
        }

        // This name check runs after the remote client was created, so a clash here leaves that
        // remote client in place.
        var user = await this._userManager.FindByNameAsync(createClientModel.Email);
        if (user != null)
        {
            ModelState.AddModelError("UserAlreadyExist", "Користувач з іменем " + createClientModel.Email + " вже існує");
            return BadRequest(ModelState);
        }


        // The local admin uses the email as user name and starts inactive.
        var res = await this._userManager.CreateAsync(new()
        {
            UserName = createClientModel.Email,
            FirstName = createClientModel.FirstName,
            LastName = createClientModel.LastName,
            Role = RoleType.Admin,
            ClientId = firstCertificateInfo,
            IsActive = false
        }, createClientModel.Password);

        if (!res.Succeeded)
        {
            return BadRequest(ModelState);
        }

        return Ok(res);
    }

    [HttpPost("UpdateVersion")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<bool> UpdateVersion([FromBody] string version)
    {
        var clientIdInfo = await _usersExtraService.GetClientId();

        return true;
    }

    [HttpGet("GetIsEmailConfirmed")]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> GetIsEmailConfirmed()
    {
        int clientId = await _usersExtraService.GetClientId();

        bool isActive = await _licenseService.GetIsEmailConfirmed(clientId);

        return Ok(isActive);
    }

    [HttpPost("ChangeEmailAddress")]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> ChangeEmailAddress([FromBody] string email)
    {
        int clientId = await _usersExtraService.GetClientId();
        // The admin's user name holds the email address, so a request with the same address is
        // refused as no change.
        var adminUser = await _usersExtraService.GetAdminUser();
        if (adminUser.UserName == email)
        {
            ModelState.AddModelError("NeedToChangeEmail", "Email адресу користувача не змінено");
            return BadRequest(ModelState);
        }

        // Only the license service is asked to change the address here; the local admin user name
        // is not touched by this endpoint.
        bool res = await _licenseService.ChangeEmailAddress(new ChangeEmailModel
        {
            ClientId = clientId,
            Email = email
        });

        return Ok(res);
    }

    [HttpGet("ResetPassword")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> ResetPassword()
    {
        var adminUser = await _usersExtraService.GetAdminUser();

        if (adminUser == null)
        {
            ModelState.AddModelError("UserNotFound", "Користувача не знайдено");

            return BadRequest(ModelState);
        }

        // The license service resets the password by the admin's email; only when it reports
        // success is the local admin record deleted.
        bool result = await _licenseService.ResetPassword(adminUser.UserName);

        if (result)
        {
            var isUserDeleted = await _userManager.DeleteAsync(adminUser);
            if (!isUserDeleted.Succeeded)
            {
                ModelState.AddModelError("UpdateUserError", "Помилка оновлення користувача");
                return BadRequest(ModelState);
            }

            return NoContent();
        }

        ModelState.AddModelError("ResetPasswordError", "Помилка скидання пароля");
        return BadRequest(ModelState);
    }


    [HttpPost("ResendConfirmationEmail")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> ResendConfirmationMail(RecipientAddress resendMailModel)
    {
        // The client id must already exist, since this endpoint updates a client and does not
        // create one.
        int clientInfo = await _usersExtraService.GetClientId();

        if (clientInfo == 0)
        {
            ModelState.AddModelError("UserNotFound", "Користувач не знайдено");
            return BadRequest(ModelState);
        }

        // Sending only Id, Email and the confirmation flag updates the remote client and triggers
        // a new confirmation email.
        clientInfo = await _licenseService.CreateOrUpdateClient(new()
        {
            Id = clientInfo,
            Email = resendMailModel.Email,
            IsNeedToSendConfirmationEmail = true
        });

        if (clientInfo == 0)
        {
            ModelState.AddModelError("ResendEmailError", "Помилка створення клієнта");
            return BadRequest(ModelState);
        }

        var adminUser = await _usersExtraService.GetAdminUser();
        // The local admin user name follows the address just sent, keeping it equal to the email
        // that GetAdminEmail returns.
        if (adminUser.UserName != resendMailModel.Email)
        {
            adminUser.UserName = resendMailModel.Email ?? adminUser.UserName;
            var updateAdminResult = await _userManager.UpdateAsync(adminUser);
            if (!updateAdminResult.Succeeded)
                return BadRequest(ModelState);
        }
        return NoContent();
    }

    [HttpGet("GetAdminEmail")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> GetAdminEmail()
    {
        var adminUser = await _usersExtraService.GetAdminUser();
        if (adminUser == null)
        {
            ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
            return BadRequest(ModelState);
        }

        // The address is read from the admin's user name, which CreateClient set to the email.
        return Ok(new RecipientAddress { Email = adminUser.UserName });
    }


    [HttpPost("GetUserInfo")]
    [ManagerAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> GetUserInfo([FromBody] GetUserInfo getUserInfo)
    {
        // Builds a proposed cashier from a stored key and the company's store settings, without
        // saving anything.
        var privateKey = await _privateKeysService.Get(getUserInfo.PrivateKeyId, getUserInfo.CompanyId.ToString());
        if (privateKey == null)
        {
            ModelState.AddModelError("PrivateKeyNotFound", "Сертифікат не знайдено");
            return BadRequest(ModelState);
        }

        var storeSettings = await _storeSettingsService.Get(getUserInfo.CompanyId.ToString());
        // The key's full name is split on single spaces: "Aaa Bbb Ccc" gives last name "Aaa" and
        // first name "Bbb", and a lone word "Aaa" gives first name "Aaa" with an empty last name.
        // Two spaces in a row make an empty entry that shifts these positions.
        string[] fullName = privateKey.FullName.Split(" ");
        string firstName = fullName.Length > 1 ? fullName[1] : fullName[0];
        string lastName = fullName.Length > 1 ? fullName[0] : string.Empty;
        // The suggested login comes from the whole full name: non-word characters and digits are
        // removed, the rest is transliterated to Latin and lowercased, e.g. "Aaa Bbb1" becomes
        // "aaabbb".
        string latin = Transliteration.CyrillicToLatin(Regex.Replace(privateKey.FullName, "[\\W\\d]", string.Empty), Language.Unknown).ToLower();
        // The cut to 20 characters happens before the final filter, so any character the filter
        // removes makes the name shorter than 20.
        if (latin.Length > 20)
            latin = latin.Substring(0, 20);
        CashierCreateModel? user = new()
        {
            UserName = Regex.Replace(latin, "[^a-zA-Z]", string.Empty),
            PrivateKeySerialNumber = getUserInfo.PrivateKeyId,
            FirstName = firstName,
            LastName = lastName,
            Role = RoleType.Cashier,
            TaxSymbols = storeSettings?.DefaultTaxSymbols
        };

        return Ok(user);
    }

    [HttpPost("GetBusinessUnits")]
    [ManagerAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> GetBusinessUnits([FromBody] GetUserInfo getUserInfo)
    {
        var privateKey = await _privateKeysService.Get(getUserInfo.PrivateKeyId, getUserInfo.CompanyId.ToString());
        if (privateKey == null)
        {
            ModelState.AddModelError("PrivateKeyNotFound", "Сертифікат не знайдено");
            return BadRequest(ModelState);
        }

        // The registrar signs in with the key file path, its stored password hash and its
        // certificate authority id; business units are asked for only after this login succeeds.
        bool isLogged = _programRegistrar.Login(privateKey.Path, privateKey.PasswordHash, privateKey.CertificateAuthorityId);
        if (!isLogged)
        {
            ModelState.AddModelError("LoginFailed", "Помилка під час читання сертифікату спробуйте ще раз");
            return BadRequest(ModelState);
        }

        var businessUnits = await _programRegistrar.GetBusinessUnits(getUserInfo.CompanyId.ToString());
        return Ok(businessUnits);
    }

    [HttpGet("CheckIfAdminAvailable")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> CheckIfAdminAvailable()
    {
        // Reports true when a local admin exists or when a 4HiPOS restore is pending; 3HiPOS
        // restore data does not count here, although CreateClient acts on it.
        var res = await _usersExtraService.IsExistAdminUser();

        if (!res)
            res = _restoreService.IsNeedToRestoreFrom4HiPOS();

        return Ok(res);
    }
}
