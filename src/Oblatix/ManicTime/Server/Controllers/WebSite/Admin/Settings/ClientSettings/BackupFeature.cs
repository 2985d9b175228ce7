namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.ClientSettings
{
	public enum BackupFeature
	{
		CoreDatabase,
		ReportsDatabase,
		Screenshots
	}
}
