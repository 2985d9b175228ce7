using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.ManicTime.Server.Controllers.Api;

public static class ApiHelper
{
    /// <summary>
    /// A request from an API client, not from a browser: it does not accept text/html.
    /// </summary>
    public static bool IsNonBrowserRequest(HttpRequest request)
    {
        return !request.Headers[HeaderNames.Accept].Any(a => a != null && a.Contains("text/html", StringComparison.OrdinalIgnoreCase));
    }
}
