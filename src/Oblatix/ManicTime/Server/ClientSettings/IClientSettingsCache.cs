namespace Oblatix.ManicTime.Server.ClientSettings
{
	public interface IClientSettingsCache
	{
		ClientSettingsCacheContent Get(int userId);
	}
}
