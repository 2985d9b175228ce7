/*
 * Authenticates non-browser API requests by bearer token. The token from the Authorization header
 * is encrypted with TripleDesCipher and looked up in UserCache by that encrypted value, and a
 * found, unlocked user becomes a claims principal. HandleAuthenticateAsync checks the header and
 * hands the token to CreateTicketAsync.
 */
using Oblatix.ManicTime.Server.Controllers.Api;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Security.Claims;
using System.Text.Encodings.Web;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgAuthenticationHandler : AuthenticationHandler<RopcgAuthenticationOptions>
    {
        private readonly UserCache _userCache;

        public RopcgAuthenticationHandler(
            UserCache userCache,
            IOptionsMonitor<RopcgAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder)
            : base(options, logger, encoder)
        {
            _userCache = userCache;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Browser requests get NoResult, so this handler neither succeeds nor fails for them
            // and adds no header.
            if (!ApiHelper.IsNonBrowserRequest(Request))
            {
                return AuthenticateResult.NoResult();
            }

            string authorization = Request.Headers[HeaderNames.Authorization];

            // Added before any check, so failed attempts also carry WWW-Authenticate: Bearer, the
            // exact value RopcgResponseMiddleware looks for.
            Response.Headers.Append(HeaderNames.WWWAuthenticate, new Microsoft.Extensions.Primitives.StringValues(RopcgContants.TokenTypes.Bearer));

            if (string.IsNullOrEmpty(authorization))
            {
                return AuthenticateResult.Fail("Authorization header is not present.");
            }

            // Case-insensitive prefix with a trailing space: "bearer abc" passes, while
            // "Bearerabc" and "Basic abc" fail.
            if (!authorization.StartsWith($"{RopcgContants.TokenTypes.Bearer} ", StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticateResult.Fail("Invalid authorization header.");
            }

            // Drops the 7-character prefix and trims, so "Bearer  abc " yields "abc" and "Bearer
            // " yields an empty token.
            string token = authorization.Substring($"{RopcgContants.TokenTypes.Bearer} ".Length).Trim();

            if (string.IsNullOrEmpty(token))
            {
                return AuthenticateResult.Fail("Invalid token.");
            }

            var ticket = await CreateTicketAsync(token);

            if (ticket == null)
            {
                return AuthenticateResult.Fail("Invalid token.");
            }

            return AuthenticateResult.Success(ticket);
        }

        protected virtual async Task<AuthenticationTicket?> CreateTicketAsync(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            // UserCache is keyed by the encrypted token, so the plaintext is encrypted first, and
            // a match needs Encrypt to reproduce the stored form.
            var encryptedToken = TripleDesCipher.Encrypt(token);

            var user = _userCache.GetByAccessToken(encryptedToken);

            if (user == null)
            {
                return null;
            }

            // A user with any non-null LockSecret is refused like an unknown token, matching the
            // check at the token endpoint.
            if (user.LockSecret != null)
            {
                return null;
            }

            List<Claim> claims = new List<Claim>()
            {
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", user.Name),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", user.UserKey)
            };
            ClaimsIdentity userIdentity = new ClaimsIdentity(claims, "Token");
            ClaimsPrincipal principal = new ClaimsPrincipal(userIdentity);
            AuthenticationProperties properties = new AuthenticationProperties()
            {
                IsPersistent = false,
                AllowRefresh = false
            };

            // The ticket names ServerAuthenticationSchemes.OAuth as its scheme, not this handler's
            // Scheme.Name.
            var ticket = new AuthenticationTicket(principal, properties, ServerAuthenticationSchemes.OAuth);

            return await Task.FromResult(ticket);
        }
    }
}
