namespace Oblatix.ManicTime.Server.ClientSettings.Dto
{
	public enum ClientSettingsScreenshotsImageFormat
	{
		Png,
		Jpg,
		Webp
	}
}
