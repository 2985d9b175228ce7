namespace Oblatix.ManicTime.Server.ClientSettings.Dto
{
	public enum ClientSettingsScreenCaptureMode
	{
		AllScreens,
		ActiveScreen,
		ActiveWindow
	}
}
