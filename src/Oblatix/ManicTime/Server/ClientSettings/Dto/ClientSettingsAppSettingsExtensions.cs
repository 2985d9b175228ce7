using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public static class ClientSettingsAppSettingsExtensions
{
    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<DeploymentFileDto?>("deployment");
    }

    public static ClientSettingsDto GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<ClientSettingsDto?>("clientSettings") ?? new ClientSettingsDto();
    }

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettingsDto clientSettings)
    {
        updater.Set("clientSettings", clientSettings);
    }
}
