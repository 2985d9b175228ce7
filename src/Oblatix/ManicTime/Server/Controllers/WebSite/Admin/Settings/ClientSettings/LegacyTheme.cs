namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.ClientSettings
{
	public enum LegacyTheme
	{
		Blue,
		Green,
		Windows,
		Dark,
		HighContrast
	}
}
