/*
 * Reads and writes a license string kept in the global-scope client settings, and registers both
 * services as container singletons. The reader takes a settings snapshot and parses the licensing
 * section's license into an EntityLocator. It returns the shared default request for Default
 * locators and resolves any other kind through IStringResolver, returning null if a step yields
 * nothing. The saver checks that a Qualified locator resolves, then writes the joined locator
 * under a resource-named key and commits through an updater.
 */
using Autofac;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using System;
using System.Threading;
using System.Threading.Tasks;

internal class LicenseSnapshotReader
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IStringResolver _stringResolver;

    public LicenseSnapshotReader(GlobalAppSettings globalAppSettings, IStringResolver stringResolver)
    {
        _globalAppSettings = globalAppSettings;
        _stringResolver = stringResolver;
    }

    public ReportRequest ReadLicenseSnapshot()
    {
        var clientSettings = _globalAppSettings.GetSnapshotForGlobalScope(null, false).GetClientSettings().DeserializeGlobal();
        var licensing = clientSettings?.Licensing;
        // The null-conditional chain passes null to Parse when the global settings or their
        // licensing section are absent.
        var license = EntityLocator.Parse(licensing?.License);

        if (license == null)
        {
            return null;
        }

        // Default locators skip resolution entirely and share one ReportRequest.Default instance.
        if (license.Kind == EntityLocatorKind.Default)
        {
            return ReportRequest.Default;
        }

        // Every non-Default kind is resolved from its two parts, and an unresolvable locator gives
        // null rather than a partial request.
        var options = _stringResolver.Resolve(license.First, license.Second);

        if (options == null)
        {
            return null;
        }

        return new ReportRequest(license, options);
    }
}

internal class LicenseSaver
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IStringResolver _stringResolver;

    public LicenseSaver(GlobalAppSettings globalAppSettings, IStringResolver stringResolver)
    {
        _globalAppSettings = globalAppSettings;
        _stringResolver = stringResolver;
    }

    public async Task SaveLicenseAsync(EntityLocator license, CancellationToken cancellationToken = default)
    {
        // Only Qualified locators are validated, so an unresolvable one throws before any updater
        // is opened or settings are written.
        if (license.Kind == EntityLocatorKind.Qualified)
        {
            var options = _stringResolver.Resolve(license.First, license.Second);

            if (options == null)
            {
                throw new InvalidOperationException(ResourceStrings.GetString(23951));
            }
        }

        // The locator is stored in its joined string form, which ReadLicenseSnapshot turns back
        // into a locator with EntityLocator.Parse.
        var licensing = new ClientSettingsLicensingDto
        {
            License = license.Join()
        };

        // The using declaration disposes the updater when the method exits, whether the commit
        // succeeded or threw.
        using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        var clientSettings = updater.GetClientSettings();

        // The with-expression copies the client settings and replaces only Global, after merging
        // the licensing DTO into the dynamic global settings and re-serializing them.
        updater.SetClientSettings(clientSettings with
        {
            Global = new DynamicSettings(clientSettings.Global).Update(ResourceStrings.GetString(23668), licensing).Serialize(),
        });

        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}

public class LicensingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // One reader and one saver exist per container, and each holds the settings and resolver
        // injected at its first resolution.
        builder.RegisterType<LicenseSnapshotReader>().SingleInstance();
        builder.RegisterType<LicenseSaver>().SingleInstance();
    }
}
