/*
 * Exposes the global screenshot settings to the admin UI. GET reads them from a fresh snapshot of
 * the global app settings, and POST writes them through a global-scope updater that is committed
 * and then disposed. Both actions require EditSettingsTypeDatabase permission. Under OpenIdConnect
 * authentication, the read returns only the enabled flag and the save changes nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.Security;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Screenshots;

[Route("ui-api/screenshotsSettings"), Authorize]
public class ScreenshotsSettingsController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsSettingsController(
        IAuthorizationTokenAccessor authorizationTokenAccessor, 
        IGlobalAppSettingsSnapshot appSettingsSnapshot, 
        GlobalAppSettings globalAppSettings)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _appSettingsSnapshot = appSettingsSnapshot;
        _globalAppSettings = globalAppSettings;
    }
    
    [HttpGet, Route("")]
    public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
    {
        var settings = _globalAppSettings.GetSnapshot();

        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettingsTypeDatabase);
        var result = settings.GetScreenshotsSettings();
        
        // Under OpenIdConnect, KeepDays and Dir stay null in the returned model; any other
        // authentication type gets all three values copied from the stored settings.
        return settings.AuthenticationType() == "OpenIdConnect" ?
            new ScreenshotsSettingsViewModel
            {
                Enabled = result.Enabled
            } :
            new ScreenshotsSettingsViewModel
            {
                Enabled = result.Enabled,
                KeepDays = result.KeepDays,
                Dir = result.Dir
            };
    }

    [HttpPost, Route("")]
    public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string path, bool isPathDefault, int? daysLimitValue)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettingsTypeDatabase);
        // Here the authentication type comes from the injected snapshot rather than from
        // GetSnapshot, and with OpenIdConnect the method returns without opening an updater.
        if (_appSettingsSnapshot.AuthenticationType() != "OpenIdConnect")
        {
            if (screenshotsEnabled)
            {
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
                // Enabling writes a whole settings object. When isPathDefault is true the given
                // path is dropped and null is stored in its place, whatever path was sent.
                // daysLimitValue passes through as given, null included.
                updater.SetScreenshotsSettings(new ScreenshotsSettings(true, isPathDefault ? null : path,
                    null, daysLimitValue, true));
                // The commit has to happen inside the block, before the using declaration disposes
                // the updater at its end.
                await updater.CommitAsync();
            }
            else
            {
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
                // Disabling only calls SetScreenshotsEnabled, so path, isPathDefault and
                // daysLimitValue are ignored in this branch.
                updater.SetScreenshotsEnabled(screenshotsEnabled);
                await updater.CommitAsync();
            }
        }
    }
}

/// <summary>
/// Dir and KeepDays are nullable because the OpenIdConnect response leaves them unset.
/// </summary>
public class ScreenshotsSettingsViewModel
{
    public bool Enabled { get; set; }
    public string? Dir { get; set; }
    public int? KeepDays { get; set; }
}
