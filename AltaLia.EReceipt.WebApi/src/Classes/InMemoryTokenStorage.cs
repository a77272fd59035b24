/*
 * Tracks issued access tokens that count as active, and answers whether a given token, fiscal
 * number or user session is still live. Tokens are read without signature checks, only to pull the
 * name claim that holds the fiscal number. Add and Check purge expired entries first, while the
 * other lookups and removals still see expired ones. Update and AddOrUpdate call Add and Remove
 * while already holding the list's lock, which works because Monitor locks are re-entrant.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using AltaLia.EReceipt.SharedModels.Identity;

namespace AltaLia.EReceipt.WebApi.Classes
{
  /// <summary>
  /// A plain list guarded by a lock on itself; tokens live only in this process and vanish on restart.
  /// </summary>
  public class InMemoryTokenStorage
  {
    private List<TokenModel> _activeTokens { get; }

    public InMemoryTokenStorage()
    {
      _activeTokens = new List<TokenModel>();
    }

    private long? GetInstanceId(string token)
    {
      var handler = new JwtSecurityTokenHandler();
      var jwtSecurityToken = handler.ReadJwtToken(token);

      var prroId = jwtSecurityToken.Claims
        .FirstOrDefault(w => w.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value;

      // Throws if the claim holds anything other than a long; a missing or blank claim yields
      // null.
      return string.IsNullOrWhiteSpace(prroId) ? null : long.Parse(prroId);
    }

    private ulong GetFiscalNumber(string token)
    {
      var handler = new JwtSecurityTokenHandler();
      var jwtSecurityToken = handler.ReadJwtToken(token);

      // Looks for a claim named FiscalNumber, falling back to the name claim that tokens from
      // JwtTokenService carry.
      var fiscalNumber = jwtSecurityToken.Claims
                           .FirstOrDefault(w => w.Type == "FiscalNumber")?.Value
                         ?? jwtSecurityToken.Claims
                           .FirstOrDefault(w => w.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value;
      
      // A claim that is absent or not a valid ulong yields 0.
      ulong.TryParse(fiscalNumber, out var id);
      return id;
    }

    /// <summary>
    /// Expired tokens are not purged here, so they still mark the checkout as in use until the next
    /// Add or Check.
    /// </summary>
    public bool CheckIfCheckoutInUse(ulong fiscalNumber)
    {
      lock (_activeTokens)
      {
        foreach (var activeToken in _activeTokens)
        {
          if (GetFiscalNumber(activeToken.AccessToken) == fiscalNumber)
          {
            return true;
          }
        }
        return false;
      }
    }

    public void Add(TokenModel token)
    {
      lock (_activeTokens)
      {
        _activeTokens.RemoveAll(r => r.Expires <= System.DateTime.UtcNow);
        _activeTokens.Add(token);
      }
    }

    public void Remove(TokenModel token)
    {
      lock (_activeTokens)
      {
        _activeTokens.RemoveAll(r => r.AccessToken.Equals(token.AccessToken));
      }
    }

    public void RemoveByFiscalNumber(long fiscalNumber)
    {
      lock (_activeTokens)
      {
        _activeTokens.RemoveAll(r => GetFiscalNumber(r.AccessToken) == (ulong)fiscalNumber);
      }
    }

    public bool Check(TokenModel token)
    {
      lock (_activeTokens)
      {
        _activeTokens.RemoveAll(r => r.Expires <= System.DateTime.UtcNow);

        return _activeTokens.Any(t => t.AccessToken.Equals(token.AccessToken));
      }
    }

    public void Update(TokenModel oldToken, TokenModel newToken)
    {
      lock (_activeTokens)
      {
        if (oldToken != null)
        {
          Remove(oldToken);
        }
        Add(newToken);
      }
    }

    public void AddOrUpdate(TokenModel token)
    {
      var instanceId = GetInstanceId(token.AccessToken);
      lock (_activeTokens)
      {
        // Removes the same user's earlier tokens of the same kind. Example: a user holds A (no
        // instance) and B (instance 123), and a new token with instance 456 arrives. B is removed
        // and A is kept, so through this method a user ends with at most one token without an
        // instance and one with any instance.
        _activeTokens.RemoveAll(r => r.UserName.Equals(token.UserName) && ((GetInstanceId(r.AccessToken) == instanceId && instanceId == null) || (instanceId != null && GetInstanceId(r.AccessToken) != null)));
        Add(token);
      }
    }

    public void RemoveAllWithRole(string role)
    {
      lock (_activeTokens)
      {
        _activeTokens.RemoveAll(r => r.Role.Equals(role));
      }
    }
  }
}
