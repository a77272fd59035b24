/*
 * Base for API controllers that read the caller's identity from the bearer token in the
 * Authorization header. Each helper pulls the token from the request again and passes it to
 * JwtTokenUtil or JwtTokenService. Registrar picks a fiscal service by the token's instance id.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.EReceipt.WebApi.Utils;
using AltaLia.Prro.Core.Services;

namespace AltaLia.EReceipt.WebApi.Controllers
{
	public class BaseController : ControllerBase
	{
		protected FiscalServiceFactory FiscalServiceFactory { get; }
		protected JwtTokenService JwtTokenService { get; }

		/// <summary>
		/// Null when no factory was supplied, because the constructor's factory parameter defaults
		/// to null.
		/// </summary>
		protected IProgramRegistrar? Registrar => FiscalServiceFactory?.Get(GetInstanceId(Request));

		protected string? CompanyId => GetCompanyId(Request)?.ToString();

		protected BaseController(JwtTokenService jwtTokenService, FiscalServiceFactory fiscalServiceFactory = null)
		{
			FiscalServiceFactory = fiscalServiceFactory;
			JwtTokenService = jwtTokenService;
		}

		protected static string GetJwt(HttpRequest req) => JwtTokenUtil.GetJwt(req, "Authorization", "bearer ", "");

		/// <summary>
		/// The ! only suppresses nullable warnings and does not check for a missing token.
		/// </summary>
		protected UserViewModel GetUserInfo(HttpRequest req) => JwtTokenService.GetUserDataFromToken(GetJwt(req)!);

		protected string? GetUserId(HttpRequest req) => JwtTokenUtil.GetUserId(GetJwt(req)!);

		protected long? GetInstanceId(HttpRequest req) => JwtTokenUtil.GetInstanceId(GetJwt(req)!);
		protected long? GetInstanceId(string token) => JwtTokenUtil.GetInstanceId(token);
		protected Guid? GetCompanyId(HttpRequest req) => JwtTokenUtil.GetCompanyId(GetJwt(req)!);
	}
}
