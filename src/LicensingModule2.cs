/*
 * Registers FileLicenseProvider as a singleton and SettingsLicenseValidator as the single
 * IStringResolver with Autofac.
 */
using Autofac;

internal class LicensingModule2 : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<FileLicenseProvider>().SingleInstance();
		builder.RegisterType<SettingsLicenseValidator>().As<IStringResolver>().SingleInstance();
	}
}
