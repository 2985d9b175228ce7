/*
 * After the rest of the pipeline runs, turns a 401 marked with WWW-Authenticate: Bearer into a
 * body linking to the token endpoint, so a client that fails bearer authentication learns where to
 * get a token. The body is a V3HomeResource written by the app's Newtonsoft JSON output formatter.
 * Its content type comes from the request headers when the formatter supports that type.
 */
using Oblatix.ManicTime.Server.Links;
using Oblatix.ManicTime.Server.Resources.V3;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgResponseMiddleware
    {
        private readonly RequestDelegate _next;

        public RopcgResponseMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context, IUris uris, IOptions<MvcOptions> options, IHttpResponseStreamWriterFactory writerFactory)
        {
            await _next(context);

            // The header must be exactly the single value Bearer, as set by
            // RopcgAuthenticationHandler or RopcgMiddleware.
            if (context.Response.Headers[HeaderNames.WWWAuthenticate] == RopcgContants.TokenTypes.Bearer)
            {
                var response = context.Response;

                // A started response has already sent its headers and can't get a new body; 200
                // and 400 replies are left alone.
                if (response?.StatusCode == StatusCodes.Status401Unauthorized && !response.HasStarted)
                {
                    V3HomeResource home = new V3HomeResource()
                    {
                        Links = new V3Link[]
                        {
                            V3Link.Create("manictime/token", uris.Token())
                        }
                    };

                    var outputFormatters = options.Value.OutputFormatters.OfType<NewtonsoftJsonOutputFormatter>();
                    // First throws if no NewtonsoftJsonOutputFormatter is registered in
                    // MvcOptions.
                    var formatter = outputFormatters.First();

                    OutputFormatterWriteContext outputFormatterWriteContext = new OutputFormatterWriteContext(
                       context.Response.HttpContext,
                       writerFactory.CreateWriter,
                       typeof(V3HomeResource),
                       home);

                    var headerValue = context.Request.Headers[HeaderNames.Accept].FirstOrDefault()
                        ?? context.Request.Headers[HeaderNames.ContentType].FirstOrDefault()
                        ?? "";

                    // "application/json, text/plain" becomes two entries; an entry with
                    // parameters, such as "application/json; q=0.9", never equals a supported
                    // type.
                    var mediaTypes = headerValue.Split(',').Select(a => a.Trim());

                    var mediaType = formatter.SupportedMediaTypes.FirstOrDefault(a =>
                    {
                        return mediaTypes.Any(c => c.Equals(a, StringComparison.OrdinalIgnoreCase));
                    });

                    // With no match, the content type stays unset for the formatter.
                    if (mediaType != null)
                    {
                        outputFormatterWriteContext.ContentType = mediaType;
                    }

                    await formatter.WriteAsync(outputFormatterWriteContext);
                }
            }
        }
    }
}
