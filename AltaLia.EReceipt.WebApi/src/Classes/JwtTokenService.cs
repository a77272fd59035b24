/*
 * Issues and reads the application's JWT access tokens. GetAuthToken maps the user's role to one
 * of the AppDefaultAuthorization role names and adds the fiscal number as the name claim when a
 * registrar is chosen. It then signs the token with HMAC-SHA256 and wraps it with its lifetime in
 * the TokenModel that InMemoryTokenStorage stores. GetUserDataFromToken reads those same claims
 * back into a UserViewModel.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;

namespace AltaLia.EReceipt.WebApi.Classes
{
  public class JwtTokenService
  {
    private readonly IConfiguration _configuration;
    private readonly ILogger _logger;

    public JwtTokenService(IConfiguration configuration, ILogger<JwtTokenService> logger)
    {
      _configuration = configuration;
      _logger = logger;
    }

    public TokenModel GetAuthToken(AppIdentityUser user, long? prroFiscalNumber, bool isChiefCashier = false)
    {
      var refreshToken = Guid.NewGuid().ToString();
      // Support, Admin and Manager map by role. Every other role becomes chief cashier or cashier,
      // depending on the flag.
      var userRole = user.Role == RoleType.Support ? AppDefaultAuthorization.SupportRoleName :
        user.Role == RoleType.Admin ? AppDefaultAuthorization.AdminRoleName :
        user.Role == RoleType.Manager ? AppDefaultAuthorization.ManagerRoleName :
        isChiefCashier ? AppDefaultAuthorization.ChiefCashierRoleName : AppDefaultAuthorization.CashierRoleName;
      
      var companyId = user.CompanyId?.ToString() ?? string.Empty;
      
      // The Jti claim carries the same GUID that is returned as RefreshToken, and
      // GetUserDataFromToken reads it back as RefreshToken.
      var claims = new List<Claim>
      {
        new(JwtRegisteredClaimNames.Jti, refreshToken),
        new(ClaimTypes.NameIdentifier, user.Id.ToString()),
        new(ClaimTypes.Role, userRole),
        new("CompanyId", companyId),
      };

      // This claim is present only when a fiscal number is given. InMemoryTokenStorage and
      // GetUserDataFromToken treat its absence as no instance.
      if (prroFiscalNumber.HasValue)
        claims.Add(new(ClaimTypes.Name, prroFiscalNumber.ToString()));
      
      var token = CreateToken(claims);

      // CreateToken gives a 25-hour lifetime, so ExpiresIn is about 90000 seconds. The token
      // stores whole seconds, which can shift that by one.
      var response = new TokenModel
      {
        AccessToken = new JwtSecurityTokenHandler().WriteToken(token),
        TokenType = "bearer",
        ExpiresIn = (int) token.ValidTo.Subtract(token.ValidFrom).TotalSeconds,
        RefreshToken = refreshToken,
        UserName = user.UserName,
        Id = user.Id,
        Role = userRole,
        Issued = token.ValidFrom,
        Expires = token.ValidTo,
        FirstName = user.FirstName,
        LastName = user.LastName,
        CompanyId = companyId
      };

      return response;
    }

    public UserViewModel GetUserDataFromToken(string token)
    {
      try
      {
        var tokenHandler = new JwtSecurityTokenHandler();
        // Parses without checking the signature or expiry; only the claims are read.
        var jsonToken = tokenHandler.ReadJwtToken(token);

        var jti = jsonToken.Claims.FirstOrDefault(w => w.Type == "jti")?.Value;
        var nameIdentifier = jsonToken.Claims.FirstOrDefault(w => w.Type == ClaimTypes.NameIdentifier)?.Value;
        // A missing or malformed user id throws here, and the catch turns that into a logged null
        // result.
        var userId = Guid.Parse(nameIdentifier);
        var prroId = jsonToken.Claims.FirstOrDefault(w => w.Type == ClaimTypes.Name)?.Value;
        long.TryParse(prroId, out var prroFiscalNumber);
        var roleName = jsonToken.Claims.FirstOrDefault(w => w.Type == ClaimTypes.Role)?.Value;
        var companyId = jsonToken.Claims.FirstOrDefault(w => w.Type == "CompanyId")?.Value;
        
        // A missing or non-numeric fiscal number parses to 0 and is reported as no instance.
        var viewModel = new UserViewModel
        {
          Id = userId,
          JWTToken = token,
          RefreshToken = jti,
          InstanceId = prroFiscalNumber == 0 ? null : prroFiscalNumber,
          RoleName = roleName,
          CompanyId = companyId
        };

        return viewModel;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, ex.Message);
        return null;
      }
    }

    private JwtSecurityToken CreateToken(IEnumerable<Claim> claims)
    {
      var issuer = "Renrevel.PRRO";
      var audience = "Renrevel.PRRO";

      var token = new JwtSecurityToken(
        issuer,
        audience,
        claims,
        DateTime.UtcNow,
        DateTime.UtcNow.AddHours(25),
        CreateCredentials("YOUR_JWT_SIGNING_KEY_PLACEHOLDER"));

      return token;
    }

    private static SigningCredentials CreateCredentials(string key)
    {
      // Signs with HMAC-SHA256 over the UTF-8 bytes of the key string.
      return new SigningCredentials(
        new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key.ToString())),
        SecurityAlgorithms.HmacSha256);
    }
  }
}
