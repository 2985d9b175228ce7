using Newtonsoft.Json;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The settings "clientSettings": what the server hands its trackers; "global" is a JSON object as a string.
/// </summary>
public record ClientSettingsDto
{
    public string? Global { get; init; }

    public ClientSettingsGlobalDto? DeserializeGlobal()
    {
        return Global == null ? null : JsonConvert.DeserializeObject<ClientSettingsGlobalDto>(Global);
    }
}

public class ClientSettingsGlobalDto
{
    public ClientSettingsLicensingDto? Licensing { get; set; }
}

public class ClientSettingsLicensingDto
{
    public string? License { get; set; }
}
