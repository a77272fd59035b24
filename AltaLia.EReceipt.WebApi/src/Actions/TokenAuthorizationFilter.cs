/*
 * Gates controller actions on an in-process list of active tokens and keeps that list in step with
 * what the actions return. Before an action runs, ValidateToken rejects a bearer token the
 * InMemoryTokenStorage no longer holds, and HasInstance rejects a token that carries no instance
 * id. After the result has executed, AddOrUpdateToken, DeleteToken and LogoutAllCashiers add, drop
 * or bulk-remove stored tokens, so those changes only affect later requests. The storage is
 * resolved from request services on each call, so its registered lifetime decides what is shared.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.EReceipt.WebApi.Utils;

namespace AltaLia.EReceipt.WebApi.Actions
{
  public class TokenAuthorizationFilter : ActionFilterAttribute
  {
    private const string _headerName = "Authorization";
    private const string _prefix = "bearer ";
    /// <summary>
    /// The steps the attribute asks for. Duplicates collapse, and the order they were passed in
    /// does not matter, because each step below is tested in a fixed order.
    /// </summary>
    private readonly HashSet<Action> _actions;

    public enum Action
    {
      ValidateToken,
      HasInstance,
      AddOrUpdateToken,
      DeleteToken,
      LogoutAllCashiers
    }

    public TokenAuthorizationFilter(params Action[] actions)
    {
      _actions = new HashSet<Action>(actions);
    }
    public override void OnActionExecuting(ActionExecutingContext filterContext)
    {
      if (_actions.Contains(Action.ValidateToken))
      {
        var jwt = JwtTokenUtil.GetJwt(filterContext.HttpContext.Request, _headerName, _prefix, "");
        var isActive =
          GetStorage(filterContext).Check(new TokenModel { AccessToken = jwt });

        if (!isActive)
        {
          // Returning here skips the HasInstance check, so a stale token always gets 401 and never
          // reaches the 400 branch.
          filterContext.Result = new UnauthorizedObjectResult("Inactive token");
          return;
        }
      }

      if (_actions.Contains(Action.HasInstance))
      {
        var jwt = JwtTokenUtil.GetJwt(filterContext.HttpContext.Request, _headerName, _prefix, "");
        if (JwtTokenUtil.GetInstanceId(jwt).HasValue)
          return;
        filterContext.Result = new BadRequestObjectResult("You in readonly mode");
      }
    }

    public override void OnResultExecuted(ResultExecutedContext context)
    {
      var storage = GetStorage(context);

      if (context.Result is OkObjectResult result && _actions.Contains(Action.AddOrUpdateToken))
      {
        // The action's OK payload is assumed to be a TokenModel. Any other payload type throws
        // here, after the response has already been produced.
        var newToken = (TokenModel) result.Value;
        storage.AddOrUpdate(newToken);
      }

      if ((context.Result is OkObjectResult or NoContentResult) && _actions.Contains(Action.DeleteToken))
      {
        var token = JwtTokenUtil.GetJwt(context.HttpContext.Request, _headerName, _prefix, "");
        var oldTokenModel = new TokenModel { AccessToken = token };
        storage.Remove(oldTokenModel);
      }
      
      if (context.Result is (OkObjectResult or NoContentResult) && _actions.Contains(Action.LogoutAllCashiers))
      {
        // The role string is matched exactly, so chief cashier tokens are kept.
        storage.RemoveAllWithRole(AppDefaultAuthorization.CashierRoleName);
      }
    }

    private InMemoryTokenStorage GetStorage(FilterContext filterContext)
    {
      return filterContext.HttpContext.RequestServices
        .GetRequiredService<InMemoryTokenStorage>();
    }
  }
}
