namespace Oblatix.ManicTime.Server.ClientSettings;

public class ClientSettingsCacheContent
{
}
