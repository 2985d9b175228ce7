using System.ComponentModel.DataAnnotations;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The deployment settings (settings "deployment") that the tracker settings file is made from.
/// </summary>
public class DeploymentFileDto
{
    public ClientSettingsServerDto? Server { get; set; }

    public string? _override { get; set; }
}

public class ClientSettingsServerDto
{
    public string? Url { get; set; }

    public string? Password { get; set; }
}

public static class DeploymentFileDtoExtensions
{
    /// <summary>
    /// Throws when the deployment settings hold errors: a server URL that is not an absolute http(s) URL, or, when
    /// asked for, a server section without a URL. No deployment settings hold no errors.
    /// </summary>
    public static void ThrowOnlyErrors(this DeploymentFileDto? deployment, bool requireServerUrl)
    {
        var server = deployment?.Server;
        if (server == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(server.Url))
        {
            if (requireServerUrl)
            {
                throw new ValidationException("Deployment settings: the server URL is missing.");
            }

            return;
        }

        if (!Uri.TryCreate(server.Url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new ValidationException($"Deployment settings: the server URL {server.Url} is not valid.");
        }
    }
}
