/*
 * Answers POST form requests at the configured TokenPath that carry grant_type=password, username
 * and password. The user is checked against the user database, and the user's stored encrypted
 * token is decrypted and returned as JSON. Requests to other paths go straight to the next
 * middleware. Failures are 400 responses with an OAuth error code, and every response written here
 * gets WWW-Authenticate: Bearer. The returned token is the plaintext whose encrypted form
 * RopcgAuthenticationHandler looks up, so both depend on the same TripleDesCipher.
 */
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Profiling;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly RopcgOptions _options;

        public RopcgMiddleware(RequestDelegate next, IOptions<RopcgOptions> options)
        {
            _next = next;
            _options = options.Value;
        }

        /// <summary>
        /// IUserDatabase and PasswordHasher are Invoke parameters, so they come from the request's
        /// services on each call.
        /// </summary>
        public async Task Invoke(HttpContext context, IUserDatabase userDatabase, PasswordHasher passwordHasher)
        {
            // Ordinal, case-sensitive match on the whole path: with TokenPath "/token", the paths
            // "/Token" and "/token/" pass through.
            if (!context.Request.Path.Equals(_options.TokenPath, StringComparison.Ordinal))
            {
                await _next(context);
                return;
            }

            // Only a POST with a urlencoded or multipart form body is read; anything else gets
            // invalid_request.
            if (!context.Request.Method.Equals(HttpMethod.Post.Method) || !context.Request.HasFormContentType)
            {
                await WriteResponseAsync(context, StatusCodes.Status400BadRequest, new RopcgResponse()
                {
                    Error = RopcgContants.Errors.InvalidRequest
                }, CancellationToken.None);

                return;
            }

            // A missing grant_type also compares unequal, so it gets unsupported_grant_type rather
            // than invalid_request.
            if (context.Request.Form[RopcgContants.Parameters.GrantType] != RopcgContants.GrantTypes.Password)
            {
                await WriteResponseAsync(context, StatusCodes.Status400BadRequest, new RopcgResponse()
                {
                    Error = RopcgContants.Errors.UnsupportedGrantType
                }, CancellationToken.None);

                return;
            }

            string username = context.Request.Form["username"];
            string password = context.Request.Form["password"];

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                await WriteResponseAsync(context, StatusCodes.Status400BadRequest, new RopcgResponse()
                {
                    Error = RopcgContants.Errors.InvalidRequest
                }, CancellationToken.None);

                return;
            }

            (var result, var token) = await TryAuthenticateAsync(username, password, userDatabase, passwordHasher, CancellationToken.None);

            if (!result)
            {
                await WriteResponseAsync(context, StatusCodes.Status400BadRequest, new RopcgResponse()
                {
                    Error = RopcgContants.Errors.InvalidGrant
                }, CancellationToken.None);

                return;
            }

            await WriteResponseAsync(context, StatusCodes.Status200OK, new RopcgResponse() { Token = token }, CancellationToken.None);
        }

        /// <summary>
        /// Yields (false, null) for an unknown user, a locked user, a wrong password or a user with
        /// no stored token; it never creates a token and only returns the stored one.
        /// </summary>
        private async Task<Tuple<bool, string?>> TryAuthenticateAsync(string username, string password, IUserDatabase userDatabase, PasswordHasher passwordHasher, CancellationToken cancellationToken)
        {
            // The key is lowercased first, so "Alice" and "alice" find the same ManicTime user;
            // SingleOrDefault throws if more than one user matches.
            var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", username.ToLower()), cancellationToken);
            var user = users.SingleOrDefault();

            if (user == null)
            {
                return Tuple.Create<bool, string?>(false, null);
            }

            if (user.LockSecret != null)
            {
                return Tuple.Create<bool, string?>(false, null);
            }

            if (!passwordHasher.VerifyHashedPassword(user.Password, password))
            {
                return Tuple.Create<bool, string?>(false, null);
            }

            // A user without a stored token can't sign in here and gets the same invalid_grant as
            // a wrong password.
            if (string.IsNullOrEmpty(user.Token))
            {
                return Tuple.Create<bool, string?>(false, null);
            }

            var accessToken = TripleDesCipher.Decrypt(user.Token);

            return Tuple.Create<bool, string?>(true, accessToken);
        }

        private async Task WriteResponseAsync(HttpContext context, int statusCode, object response, CancellationToken cancellationToken)
        {
            using (Profiler.Task(nameof(RopcgMiddleware) + ".WriteResponse"))
            {
                // Same marker the handler adds; RopcgResponseMiddleware only rewrites 401
                // responses, so these 400 and 200 replies stay as written.
                context.Response.Headers.Append(HeaderNames.WWWAuthenticate, new Microsoft.Extensions.Primitives.StringValues(RopcgContants.TokenTypes.Bearer));
                context.Response.Headers.Append(HeaderNames.ContentType, new Microsoft.Extensions.Primitives.StringValues(MediaTypes.ApplicationJson));
                context.Response.StatusCode = statusCode;

                // Null properties are dropped, so success is {"token": ...} and failure is
                // {"error": ...}, both indented.
                await context.Response.WriteAsync(JsonConvert.SerializeObject(response, Formatting.Indented), cancellationToken);
            }
        }
    }
}
