/*
 * Adds an administrator account when the server starts, through a security service created without
 * any user. Credentials come from app settings when an admin username is configured there;
 * otherwise they come from startup arguments, if those ask for an admin to be added. When a
 * settings username is present, the startup arguments are never consulted. Stopping the service
 * does nothing.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Security;

public class AddAdministratorStartupService : IStartupService
{
    private readonly ISecurityService _securityService;
    private readonly ServerStartupArguments _startupArguments;
    private readonly GlobalAppSettings _appSettings;
    private readonly ILogger<AddAdministratorStartupService> _logger;

    public AddAdministratorStartupService(SecurityServiceFactory securityServiceFactory, ServerStartupArguments startupArguments, GlobalAppSettings appSettings, ILogger<AddAdministratorStartupService> logger)
    {
        _startupArguments = startupArguments;
        _appSettings = appSettings;
        _logger = logger;

        // note: this service has no user!
        // it relies on security service in admin mode only (i.e. no user must be set in owner's user context)
        _securityService = securityServiceFactory.Create();  
    }

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // When the factory produced no security service, startup goes on without adding any
        // administrator.
        if (_securityService == null)
        {
            return StartupServiceStartResult.Ok;
        }

        var appSettingsSnapshot = _appSettings.GetSnapshot();
        var adminUsernameFromSettings = appSettingsSnapshot.Get<string>("admin.username");
        // The settings path returns from inside this block, so the startup-argument path below
        // runs only when no admin username is configured, even if the AddAdmin argument is set.
        if (adminUsernameFromSettings != null)
        {
            _logger.LogInformation("Admin is being added from settings.");
            // The password is read as nullable and passed on unchanged, even when the setting is
            // absent.
            var password = appSettingsSnapshot.Get<string?>("admin.password");
            var addResult = await _securityService.AddAdministratorAsync(adminUsernameFromSettings, password, false, false, cancellationToken).ConfigureAwait(false);
            // Every result from the settings path maps to Ok, so a failed add from settings never
            // stops startup.
            return addResult switch
            {
                SecurityTypes.AddAdministratorResult.UserAdded => StartupServiceStartResult.Ok,
                _ => StartupServiceStartResult.Ok,  // let it run anyway
            };
        }

        if (_startupArguments.AddAdmin)
        {
            _logger.LogInformation("Admin is being added from startup arguments.");
            var addResult = await _securityService.AddAdministratorAsync(_startupArguments.Username, _startupArguments.Password, true, true, cancellationToken).ConfigureAwait(false);
            // Only Failed becomes Error; every other result, UserAdded included, lets startup
            // continue.
            return addResult switch
            {
                SecurityTypes.AddAdministratorResult.Failed => StartupServiceStartResult.Error,
                _ => StartupServiceStartResult.Ok,
            };
        }

        // Neither a settings username nor the AddAdmin argument is present, so there is nothing to
        // add.
        return StartupServiceStartResult.Ok;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }
}
