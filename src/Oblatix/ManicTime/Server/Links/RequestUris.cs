using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;

namespace Oblatix.ManicTime.Server.Links;

/// <summary>
/// Absolute URLs of the server's resources, on the address the current request came to.
/// </summary>
public class RequestUris : IUris
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IOptions<RopcgOptions> _ropcgOptions;

    public RequestUris(IHttpContextAccessor httpContextAccessor, IOptions<RopcgOptions> ropcgOptions)
    {
        _httpContextAccessor = httpContextAccessor;
        _ropcgOptions = ropcgOptions;
    }

    public string Token()
    {
        var request = _httpContextAccessor.HttpContext!.Request;
        return $"{request.Scheme}://{request.Host}{request.PathBase}{_ropcgOptions.Value.TokenPath}";
    }
}
