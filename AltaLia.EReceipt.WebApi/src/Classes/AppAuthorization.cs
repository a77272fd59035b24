/*
 * Authorization attributes that all use the Bearer scheme and differ only in which role names they
 * accept. Roles is a comma-separated list, and a user passes when holding any one listed role.
 * These constants are the same strings JwtTokenService writes into the role claim, so a renamed
 * role changes both issuing and checking.
 */
using Microsoft.AspNetCore.Authorization;

namespace AltaLia.EReceipt.WebApi.Classes
{
  public class AppDefaultAuthorization : AuthorizeAttribute
  {
    public const string AdminRoleName = "ADMIN";
    public const string CashierRoleName = "CASHIER";
    public const string ChiefCashierRoleName = "CHIEFCASHIER";
    public const string SupportRoleName = "SUPPORT";
    public const string ManagerRoleName = "MANAGER";

    public AppDefaultAuthorization()
    {
      AuthenticationSchemes = "Bearer";
    }
  }

  /// <summary>
  /// админ или поддержка 
  /// </summary>
  public class AdminAuthorize : AppDefaultAuthorization
  {
    public AdminAuthorize()
    {
      Roles = $"{AdminRoleName}, {SupportRoleName}";
    }
  }

  /// <summary>
  /// управляющий
  /// </summary>
  public class ManagerAuthorize : AppDefaultAuthorization
  {
    public ManagerAuthorize()
    {
      // Admins and support pass here too, while CashierAuthorize below admits only the two cashier
      // roles.
      Roles = $"{ManagerRoleName}, {AdminRoleName}, {SupportRoleName}";
    }
  }
  
  /// <summary>
  /// кассир или старший кассир
  /// </summary>
  public class CashierAuthorize : AppDefaultAuthorization
  {
    public CashierAuthorize()
    {
      Roles = $"{CashierRoleName}, {ChiefCashierRoleName}";
    }
  }

  /// <summary>
  /// поддержка
  /// </summary>
  public class SuppotAuthorize : AppDefaultAuthorization
  {
    public SuppotAuthorize()
    {
      Roles = SupportRoleName;
    }
  }

  /// <summary>
  /// любая роль для авторизации
  /// </summary>
  public class AnyAuthorize : AppDefaultAuthorization
  {
    public AnyAuthorize()
    {
      Roles = $"{AdminRoleName}, {CashierRoleName}, {ChiefCashierRoleName}, {ManagerRoleName}, {SupportRoleName}";
    }
  }
}
