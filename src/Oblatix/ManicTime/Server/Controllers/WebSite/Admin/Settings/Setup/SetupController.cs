/*
 * Serves the admin setup screen for tracker deployment. It returns the stored deployment settings,
 * checks whether a client account can be used, and builds a downloadable JSON settings file for
 * trackers. Every action first asserts AdminAccess on the current token. Account checks go to the
 * user database when authentication is ManicTime, and otherwise to Windows credential validation
 * through CheckWindowsUser. Settings are read from a fresh global snapshot on each call.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

/// <summary>
/// There is no class-level Authorize attribute, so each action carries its own.
/// </summary>
[Route("ui-api/setup")]
public class SetupController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<SetupController> _logger;

    public SetupController(
        IAuthorizationTokenAccessor authorizationTokenAccessor, 
        GlobalAppSettings globalAppSettings, 
        IUserDatabase userDatabase,
        ILogger<SetupController> logger)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
        _logger = logger;
    }

    [Authorize]
    [HttpGet]
    [Route("")]
    public DeploymentFileDto Get()
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.AdminAccess);

        var result = _globalAppSettings.GetSnapshot().GetDeploymentContent();
        result.ThrowOnlyErrors(true);

        return result;
    }

    [Authorize]
    [HttpGet]
    [Route("checkUser")]
    public async Task<object> CheckUser(
        string clientUsername, 
        string clientPassword, 
        bool updateClientPassword,
        CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.AdminAccess);

        // An empty or null username is rejected before any settings or database access.
        if (string.IsNullOrEmpty(clientUsername))
        {
            return ClientValidStatus.Invalid;
        }

        try
        {
            // Check users
            var settings = _globalAppSettings.GetSnapshot();
            // With ManicTime authentication the name is matched in lowercase against ManicTime
            // users. No match gives Invalid, one entry with a null LockSecret gives Valid, and
            // matches that all have a LockSecret give UserLocked. More than one unlocked match
            // makes SingleOrDefault throw, and the catch below turns that into Invalid.
            if (settings.AuthenticationType() == "ManicTime")
            {
                var users = await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()), 
                    cancellationToken);
                if (users.Length == 0)
                {
                    return ClientValidStatus.Invalid;
                }

                var user = users.SingleOrDefault(a => a.LockSecret == null);
                return user != null ? ClientValidStatus.Valid : ClientValidStatus.UserLocked;
            }

            // Other authentication types expect exactly one backslash: "CORP\jane" splits into
            // domain CORP and user jane, while "jane" or "a\b\c" give Invalid.
            var items = clientUsername.Split('\\');
            if (items.Length != 2)
            {
                return ClientValidStatus.Invalid;
            }

            // Unless the caller is supplying a new password, the submitted one is replaced by the
            // password stored in the deployment settings' server section. It becomes null when the
            // deployment content or its server section is missing.
            if (!updateClientPassword)
            {
                var deploymentSettings = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                deploymentSettings.ThrowOnlyErrors(false);
                clientPassword = deploymentSettings?.Server?.Password;
            }

            return CheckWindowsUser(items[0], items[1], clientPassword) ? ClientValidStatus.Valid : ClientValidStatus.Invalid;
        }
        catch (Exception e)
        {
            // Any exception in the check is logged with the username and reported as Invalid
            // instead of reaching the caller.
            _logger.LogError(e, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }
        
    [Authorize]
    [HttpPost]
    [Route("")]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.AdminAccess);

        // These headers make the browser save the response as ManicTimeTrackerSettings.json
        // instead of displaying it.
        Response.ContentType = MediaTypes.ApplicationJson;
        Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");
        var deploymentSettings = _globalAppSettings.GetSnapshot().GetDeploymentContent();
        // With no stored deployment content, an empty one is used so a file is still produced.
        if (deploymentSettings == null)
        {
            deploymentSettings = new DeploymentFileDto();
        }

        // The ??= stores a new server section in the DTO when it is absent, so the URL default
        // below ends up in the serialized output.
        ClientSettingsServerDto serverSettings = deploymentSettings.Server ??= new ClientSettingsServerDto();
        if (serverSettings.Url == null)
        {
            // A missing URL defaults to the scheme and host of this admin request, with the port
            // included when the host carries one.
            serverSettings.Url = $"{Request.Scheme}://{Request.Host}";
        }

        // _override is set to forbid on every downloaded file, whatever value was stored.
        deploymentSettings._override = "forbid";
        // Output is indented, null properties are dropped and property names are camel-cased, so
        // unset settings are left out of the file instead of written as null.
        return Json(deploymentSettings, new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        });
    }

    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string domain, string user, string password)
    {
        // A domain equal to this machine's name, compared case-insensitively, is validated against
        // local machine accounts; any other name is treated as a domain.
        var contextType = domain.EqualsIgnoringCase(Environment.MachineName) ? ContextType.Machine : ContextType.Domain;
        try
        {
            using var context = new PrincipalContext(contextType, domain);
            return context.ValidateCredentials(user, password);
        }
        catch (Exception e)
        {
            // Exceptions from creating the context or validating the credentials are logged and
            // count as invalid credentials.
            _logger.LogError(e, "Error checking Windows user {user}", user);
            return false;
        }
    }
}

public class SetupPostViewModel
{
    public string ServerUrl { get; set; }
    public string DataFolderOption { get; set; }
    public string DataFolder { get; set; }
    public string LogOnAs { get; set; }
    public string ClientUsername { get; set; }
    public string ClientPassword { get; set; }
    public bool UpdateClientPassword { get; set; }
    public bool UpdatePassword { get; set; }
    public bool LogOnAsFollowingMtAuth { get; set; }
    public string ClientUsernameMtAuth { get; set; }
    public bool SendAsFollowingUser { get; set; }
}
