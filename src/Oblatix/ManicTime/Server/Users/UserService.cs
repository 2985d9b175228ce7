/*
 * Keeps stored user records in line with Windows directory data and hands other user operations to
 * the user database. UpdateUserDetailsFromActiveDirectoryAsync fetches directory details for a
 * batch of users in one call, copies the non-null fields onto each ServerUser, then passes the
 * batch's ids to the user database. RenameDuplicateUsernamesAsync loads every user, resets the
 * source username of unlocked local users, then renames one directory user for each entry in a
 * duplicate-account map. The constructor stores the injected services in readonly fields that the
 * methods share.
 */
using System.Security.Cryptography;

namespace Oblatix.ManicTime.Server.Users
{
    using Shared.AppSettings;
    using LeaveOfAbsence;
    using LeaveOfAbsence.AllowedLeaves;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Shared.Multitenancy;
    using Notifications;
    using Screenshots;
    using Security;
    using Security.ServerRoles;
    using Shared.AsyncHelpers;
    using Shared.Teams;
    using Shared.Timelines;
    using Shared.Users;
    using Workplaces;
    using Workplaces.Rules.Users;
    using Plugins.TagCombinationsStore;
    using Shared;
    using Exceptions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Versioning;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    public partial class UserService : IUserService
    {
        /// <summary>
        /// Returns true with no condition, regardless of user, role or settings.
        /// </summary>
        public bool CanEditUsers
        {
            get { return true; }
        }

        public UserService(
            IUserDatabase userDatabase,
            ServerRoleDatabase serverRoleDatabase,
            TeamDatabase teamDatabase,
            LeaveService leaveService,
            LeaveTypeDatabase leaveTypeDatabase,
            IWindowsUserFinder windowsUserFinder,
            ITimelineService timelineService,
            PasswordHasher passwordHasher,
            ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
            GlobalAppSettings globalAppSettings,
            ILogger<UserService> logger,
            TokenGenerator tokenGenerator,
            IUserContextScopeFactory userContextScopeFactory,
            IMultitenancySettings multitenancySettings,
            NotificationService notificationService,
            IServiceProvider serviceProvider,
            TagCombinationListDatabase tagCombinationListDatabase,
            AnnualLeaveDatabase annualLeaveDatabase,
            AssignmentUpdaterFactory assignmentUpdaterFactory,
            TimeProvider timeProvider)
        {
            _userDatabase = userDatabase;
            _serverRoleDatabase = serverRoleDatabase;
            _teamDatabase = teamDatabase;
            _leaveService = leaveService;
            _leaveTypeDatabase = leaveTypeDatabase;
            _windowsUserFinder = windowsUserFinder;
            _timelineService = timelineService;
            _passwordHasher = passwordHasher;
            _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
            _globalAppSettings = globalAppSettings;
            _logger = logger;
            _tokenGenerator = tokenGenerator;
            _userContextScopeFactory = userContextScopeFactory;
            _multitenancySettings = multitenancySettings;
            _notificationService = notificationService;
            _tagCombinationListDatabase = tagCombinationListDatabase;
            _annualLeaveDatabase = annualLeaveDatabase;
            _assignmentUpdaterFactory = assignmentUpdaterFactory;
            _timeProvider = timeProvider;
            // The license reader is resolved from the service provider instead of being a
            // constructor parameter; GetRequiredService throws if LicenseSnapshotReader is not
            // registered, so construction fails then.
            _licenseReader = serviceProvider.GetRequiredService<LicenseSnapshotReader>();
        }

        /// <summary>
        /// Returns the task of RemoveAllDeletedUserReferences directly, without awaiting it here.
        /// </summary>
        public Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
        {
            return RemoveAllDeletedUserReferences(cancellationToken);
        }

        [SupportedOSPlatform("windows")]
        public Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
        {
            // Every user source is cast to WindowsUserSource, so a user with any other source type
            // makes the array build throw InvalidCastException before any user is changed. The
            // details come back keyed by username and are looked up per user below.
            var userDetails = _windowsUserFinder
                .GetUserDetails(users
                    .Select(x => x.UserSource)
                    .Cast<WindowsUserSource>()
                    .Select(x => x.Username)
                    .ToArray());

            foreach (var user in users)
            {
                // Users carrying the stored tag-combination-list override key are skipped
                // entirely, so none of their directory fields are refreshed.
                if (user.CustomData.ContainsKey(TagCombinationsConstants.StoredTagCombinationListOverrideKey))
                {
                    continue;
                }

                // Users the directory lookup did not return are left as they are.
                if (!userDetails.TryGetValue(((WindowsUserSource)user.UserSource).Username, out var userData))
                {
                    continue;
                }

                // Only non-null directory values overwrite, so a missing manager, email or UPN
                // keeps the stored value. The manager is written into custom data before the
                // workplace migration is called on the same user.
                if (userData.Manager != null)
                {
                    user.CustomData[AssignmentUpdaterBase.ManagerKey] = userData.Manager;
                    user.MigrateManagerDataToUserCustomWorkplaces();
                }

                if (userData.Email != null)
                {
                    user.UserSource.Email = userData.Email;
                }

                // A null sync flag leaves the stored flag unchanged and only logs a warning.
                if (userData.IsEntraIdSynced is bool isEntraIdSynced)
                {
                    user.UserSource.IsEntraIdSynced = isEntraIdSynced;
                }
                else
                {
                    _logger.LogWarning("AD: User {username} is_entra_id_synced returned null", user.UserSource.Username);
                }

                if (userData.Upn != null)
                {
                    user.UserSource.ActiveDirectoryUpn = userData.Upn;
                }
            }

            _logger.LogTrace("AD: Updating user details");

            // The ids of every input user are passed, including those skipped above.
            return _userDatabase.UpdateUserDetailsAsync(users.Select(x => x.Id).ToArray(), cancellationToken);
        }

        [SupportedOSPlatform("windows")]
        public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
        {
            var users = await _userDatabase.GetAllAsync(cancellationToken);
            var activeUsers = users.Where(x => x.IsLocked == false);

            // This pass runs only if at least one unlocked user has a local source. Inside it,
            // locked and non-local users are skipped again, so only unlocked local users get their
            // source username reset to Username and are upserted one at a time.
            if (activeUsers.Any(x => x.UserSource is LocalUserSource))
            {
                foreach (var user in users)
                {
                    if (user.IsLocked)
                        continue;
                    if (!(user.UserSource is LocalUserSource))
                        continue;
                    user.UserSource.Username = user.Username;
                    await Task.Run(() => _userDatabase.UpsertAsync(user, cancellationToken));
                }
            }

            Dictionary<string, string> duplicatesDictionary;

            // The domain comes from the first directory AuthUsername that has a separator. Text
            // before a backslash wins, so "CORP\jdoe" gives "CORP". Without a backslash, the text
            // after an at sign is used, so "jdoe@domain" gives "domain". If no name has either
            // separator, domain is null.
            if (users.Any(x => x.UserSource is ActiveDirectoryUserSource))
            {

                var domain = users
                    .Select(x => x.UserSource)
                    .OfType<ActiveDirectoryUserSource>()
                    .Select(x => (x.AuthUsername.Contains('\\')
                            ? x.AuthUsername.Substring(0, x.AuthUsername.IndexOf('\\'))
                            : x.AuthUsername.Contains('@') ? x.AuthUsername.Substring(x.AuthUsername.IndexOf('@') + 1) : null))
                    .FirstOrDefault(x => x != null);

                duplicatesDictionary = _windowsUserFinder.GetUsersWithDuplicateSamAccountName(domain);
            }
            else
            {
                // With no directory-backed users, the overload without a domain is used.
                duplicatesDictionary = _windowsUserFinder.GetUsersWithDuplicateSamAccountName();
            }

            // Each map key is a directory account name and its value is the new username. Matching
            // directory users are ordered by Id, and only one of them is renamed: the lowest-Id
            // unlocked user, or the lowest-Id user if all are locked. For example, if Id 3 is
            // locked and Id 7 is unlocked, Id 7 is renamed. A key with no matching user is
            // skipped.
            foreach (var duplicateUser in duplicatesDictionary)
            {
                var matchingUsers = users
                    .Where(x => x.UserSource is ActiveDirectoryUserSource)
                    .Where(x => ((ActiveDirectoryUserSource)x.UserSource).ActiveDirectoryUsername == duplicateUser.Key).OrderBy(x => x.Id);

                var user = matchingUsers.FirstOrDefault(x => x.IsLocked == false);
                if (user is null)
                    user = matchingUsers.FirstOrDefault();
                if (user is null)
                    continue;
                user.UserSource.Username = duplicateUser.Value;
                await Task.Run(() => _userDatabase.UpsertAsync(user, cancellationToken));
            }
        }


        /// <summary>
        /// Creation is delegated to the user database without any lock or duplicate check here.
        /// </summary>
        public Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
        {
            return _userDatabase.CreateUserAsync(manicTimeUser, cancellationToken);
        }

        private readonly AsyncLockWithKey _getOrCreateUserLock = new(true);
        private readonly IUserDatabase _userDatabase;
        private readonly ServerRoleDatabase _serverRoleDatabase;
        private readonly TeamDatabase _teamDatabase;
        private readonly LeaveService _leaveService;
        private readonly LeaveTypeDatabase _leaveTypeDatabase;
        private readonly IWindowsUserFinder _windowsUserFinder;
        private readonly ITimelineService _timelineService;
        private readonly PasswordHasher _passwordHasher;
        private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ILogger<UserService> _logger;
        private readonly TokenGenerator _tokenGenerator;
        private readonly IUserContextScopeFactory _userContextScopeFactory;
        private readonly IMultitenancySettings _multitenancySettings;
        private readonly NotificationService _notificationService;
        private readonly TagCombinationListDatabase _tagCombinationListDatabase;
        private readonly AnnualLeaveDatabase _annualLeaveDatabase;
        private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
        private readonly TimeProvider _timeProvider;
        private readonly LicenseSnapshotReader _licenseReader;
    }
}
