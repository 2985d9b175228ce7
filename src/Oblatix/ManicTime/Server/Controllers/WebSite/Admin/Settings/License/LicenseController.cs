/*
 * Serves the admin license settings API: reading the stored license, validating a name and key
 * without saving them, and saving either a license or trial mode. Each action checks the caller's
 * token for ManageSettings first. When that permission is missing, the GET actions answer with
 * null or an all-null result, while Post throws. Reading uses LicenseSnapshotReader, validation
 * uses IStringResolver and saving uses LicenseSaver, all taken from the service provider in the
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.ManicTime.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly IStringResolver _licenseDataProvider;
    private readonly LicenseSnapshotReader _licenseReader;
    private readonly LicenseSaver _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _licenseDataProvider = serviceProvider.GetRequiredService<IStringResolver>();
        _licenseReader = serviceProvider.GetRequiredService<LicenseSnapshotReader>();
        _licenseWriter = serviceProvider.GetRequiredService<LicenseSaver>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [HttpGet]
    [Authorize]
    public LicenseViewModel Get()
    {
        // Returning null here means an unauthorized caller and a missing snapshot get the same
        // empty response.
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.ManageSettings))
        {
            return null;
        }

        var licenseInfo = _licenseReader.ReadLicenseSnapshot();
        if (licenseInfo == null)
        {
            return null;
        }

        // A locator whose Kind has its default value means trial, so only the limit is returned.
        if (licenseInfo.Locator.Kind == default)
        {
            return new LicenseViewModel { LicenseType = "trial", Quantity = licenseInfo.Options.Limit };
        }

        // A null Day gives a null expiration date; otherwise Day becomes a DateTime at midnight.
        return new LicenseViewModel
        {
            LicenseType = "license",
            LicenseName = licenseInfo.Locator.First,
            LicenseKey = licenseInfo.Locator.Second,
            FreeUpgradeExpirationDate = licenseInfo.Options.Day?.ToDateTime(TimeOnly.MinValue),
            Quantity = licenseInfo.Options.Limit,
            LicenseKeyHash = licenseInfo.Options.Label
        };
    }

    [HttpGet]
    [Route("check"), Authorize]
    public LicenseCheckResult Check(string licenseName, string licenseKey)
    {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.ManageSettings))
        {
            return LicenseCheckResult.Null;
        }

        try
        {
            // Trimming keeps surrounding whitespace from making a valid pair fail; null inputs
            // stay null.
            var result = _licenseDataProvider.Resolve(licenseName?.Trim(), licenseKey?.Trim());
            if (result == null)
            {
                return LicenseCheckResult.InvalidLicenseKey;
            }

            // A resolved entry with Enabled set is reported as Expired.
            if (result.Enabled)
            {
                return LicenseCheckResult.Expired;
            }

            return new LicenseCheckResult(null, result.Day?.ToDateTime(TimeOnly.MinValue), result.Limit);
        }
        catch (SHA1EncryptionNotSupportedException)
        {
            // Other exceptions from Resolve are not caught and reach the caller.
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    [HttpPost]
    [Authorize]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        // Unlike the GET actions, an unauthorized caller makes this throw instead of getting an
        // empty result.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageSettings);

        EntityLocator licenseInfo;
        switch (viewModel.LicenseType)
        {
            case "license":
                licenseInfo = EntityLocator.Create(viewModel.LicenseName, viewModel.LicenseKey);
                break;
            case "trial":
                licenseInfo = EntityLocator.Empty;
                break;
            // An unknown or null license type returns without saving, leaving the stored license
            // unchanged.
            default:
                return;
        }

        await _licenseWriter.SaveLicenseAsync(licenseInfo, cancellationToken);
    }
}
