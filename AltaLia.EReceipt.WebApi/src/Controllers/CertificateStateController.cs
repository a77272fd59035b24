/*
 * Returns signing-key certificate information scoped by the caller's role, read from the validated
 * token. Cashiers and chief cashiers get a summary of their own key. Managers get every key of
 * their company, and support or admin users get every key the service returns. Any other role gets
 * an empty 200 response.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Certificates.State;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;

namespace AltaLia.EReceipt.WebApi.Controllers;

[Route("api/[controller]")]
[ApiController]
public class CertificateStateController : BaseController
{
	private readonly PrivateKeysService _privateKeysService;
	public CertificateStateController(FiscalServiceFactory fsf, JwtTokenService jwtTokenService, PrivateKeysService privateKeysService) : base(jwtTokenService, fsf)
	{
		_privateKeysService = privateKeysService;
	}

	[HttpGet("Get")]
	[AnyAuthorize]
	[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
	public async Task<IActionResult> Get()
	{
		var userInfo = GetUserInfo(Request);
		switch (userInfo.RoleName)
		{
			case "CHIEFCASHIER":
			case "CASHIER":
				// The key is looked up by both user id and company id. It is cut down to the
				// holder's name and expiry, plus the caller's id.
				var privateKey = await _privateKeysService.GetByUser(userInfo.Id, userInfo.CompanyId);
				var res = new CertificateStateModel { FullName = privateKey.FullName, ValidTo = privateKey.ValidTo, UserId = userInfo.Id };
				return Ok(res);

			case "MANAGER":
				var keyForManager = (await _privateKeysService.GetAllByCompany(userInfo.CompanyId)).ToList();
				return Ok(keyForManager);

			case "SUPPORT":
			case "ADMIN":
				var keyForAdmin = (await _privateKeysService.GetAll()).ToList();
				return Ok(keyForAdmin);

			default:
				// An unrecognised role is not treated as an error: the caller still gets 200, only
				// without a body.
				return Ok();
		}
	}
}
