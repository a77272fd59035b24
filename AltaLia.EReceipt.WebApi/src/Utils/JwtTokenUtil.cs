/*
 * Pulls a JWT out of an HTTP request header and reads single claims from it. Each getter parses
 * the token again with its own JwtSecurityTokenHandler. ReadJwtToken only decodes the token and
 * does not validate it.
 */
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;

namespace AltaLia.EReceipt.WebApi.Utils
{
    public static class JwtTokenUtil
    {
        public static long? GetInstanceId(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            var securityToken = handler.ReadJwtToken(token);
            var value =
                securityToken.Claims.FirstOrDefault(w =>
                    w.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value;

            // The instance id comes from the standard name claim. A missing or blank claim yields
            // null, while non-numeric text makes long.Parse throw.
            return string.IsNullOrWhiteSpace(value) ? null : long.Parse(value);
        }

        public static Guid? GetCompanyId(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            var securityToken = handler.ReadJwtToken(token);
            var value = securityToken.Claims.FirstOrDefault(w => w.Type == "CompanyId")
                ?.Value;
            // An absent claim gives null, and malformed GUID text throws.
            Guid? res = string.IsNullOrWhiteSpace(value) ? null : Guid.Parse(value);
            return res;
        }

        public static string GetUserId(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            var securityToken = handler.ReadJwtToken(token);
            // Returns the raw nameidentifier claim text, or null if the claim is absent.
            return securityToken.Claims
                .FirstOrDefault(w => w.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
                ?.Value;
        }

        /// <summary>
        /// Достает jwt из запроса.
        /// </summary>
        /// <param name="req">Запрос</param>
        /// <param name="headerName">Название заголовка</param>
        /// <param name="prefix">Префикс</param>
        /// <param name="replaceData">Строка, которой нужно заменить префикс</param>
        public static string GetJwt(HttpRequest req, string headerName = "Authorization", string prefix = "bearer ",
            string replaceData = "")
        {
            // Every case-insensitive occurrence of the prefix is replaced, not only a leading one,
            // so "Bearer abc" becomes "abc". A missing header gives an empty string.
            var res =
                req.Headers[headerName].ToString()
                    .Replace(prefix, replaceData, StringComparison.InvariantCultureIgnoreCase);

            return res;
        }
    }
}
