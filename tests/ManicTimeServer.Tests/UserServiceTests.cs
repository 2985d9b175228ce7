using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace ManicTimeServer.Tests;

public class UserServiceTests
{
    private static WindowsUser Windows(string sid, string username) =>
        new(sid, username, (_, _) => Task.FromResult(new UserDetails(username + " name", username + "@example.com")));

    private static async Task<ServerUser> ReloadAsync(IServiceProvider services, ServerUser user) =>
        (await services.Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserId(user.UserId) with { IncludeMarkedAsDeleted = true })).Single();

    [Fact]
    public async Task GetOrCreate_CreatesWithinTheLicenceLimit()
    {
        var services = ProgramContainer.Create(new JObject(), out _);
        var userService = services.Get<UserService>();

        await Assert.ThrowsAsync<UserNotFoundException>(() => userService.GetOrCreateUserAsync(new ManicTimeUser("Nobody"), default));
        var ann = (await userService.GetOrCreateUserAsync(Windows("S-1", "DOM\\ann"), default)).ServerUser;
        var ben = (await userService.GetOrCreateUserAsync(Windows("S-2", "DOM\\ben"), default)).ServerUser;
        await services.Get<LicenseSaver>().SaveLicenseAsync(EntityLocator.Empty);
        var cat = (await userService.GetOrCreateUserAsync(Windows("S-3", "DOM\\cat"), default)).ServerUser;
        var renamed = await userService.GetOrCreateUserAsync(Windows("S-1", "DOM\\anna"), default);

        Assert.Equal(("DOM\\ann name", "DOM\\ann@example.com", UserActiveStatus.Active), (ann.Name, ann.Email, ann.ActiveStatus));
        Assert.Equal(UserActiveStatus.Archived, ben.ActiveStatus);
        Assert.Equal(UserActiveStatus.Active, cat.ActiveStatus);
        Assert.True(renamed.Existed);
        Assert.Equal((ann.UserId, "DOM\\anna"), (renamed.ServerUser.UserId, (await ReloadAsync(services, ann)).Username));
    }

    [Fact]
    public async Task LockUnlockResetsMailErrorAndPrimaryTeam()
    {
        var services = ProgramContainer.Create(new JObject(), out _);
        var userService = services.Get<UserService>();
        var bob = await services.AddUserAsync("Bob", "old", "t0");
        var hasher = services.Get<PasswordHasher>();

        await Assert.ThrowsAsync<InvalidOperationException>(() => userService.SetMailErrorAsync(bob.UserId, "not locked"));
        await Assert.ThrowsAsync<ArgumentException>(() => userService.SetMailErrorAsync(999, "x"));
        await Assert.ThrowsAsync<ArgumentException>(() => userService.LockUserAsync(new ManicTimeUser("Bob"), default));
        Assert.NotNull((await userService.LockUserAsync(new ManicTimeUser("Bob") { LockSecret = "s1" }, default)).LockSecret);
        await Assert.ThrowsAsync<ArgumentException>(() => userService.UnlockUserAsync(new ManicTimeUser("Bob") { LockSecret = "s1" }, default));
        Assert.Null(await userService.UnlockUserAsync(new ManicTimeUser("Bob") { LockSecret = "wrong", Password = "p", Token = "t", CookieSecret = "c" }, default));

        await userService.LockUserAsync(new ManicTimeUser("Bob") { LockSecret = "s1" }, default);
        await userService.SetMailErrorAsync(bob.UserId, "bounced");
        var unlocked = (await userService.UnlockUserAsync(new ManicTimeUser("Bob") { LockSecret = "s1", Password = "new", Token = "t1", CookieSecret = "c1" }, default))!;
        Assert.Equal((null, "t1", "bounced"), (unlocked.LockSecret, TripleDesCipher.Decrypt(unlocked.Token!), unlocked.MailError));
        Assert.True(hasher.VerifyHashedPassword(unlocked.Password, "new"));

        await Assert.ThrowsAsync<ArgumentException>(() => userService.ForgetPasswordAsync(new ManicTimeUser("Bob"), default));
        await userService.ForgetPasswordAsync(new ManicTimeUser("Bob") { PasswordResetSecret = "r", PasswordResetDate = DateTime.UtcNow }, default);
        Assert.Null(await userService.ResetPasswordAsync(new ManicTimeUser("Bob") { PasswordResetSecret = "x", Password = "p2", Token = "t2", CookieSecret = "c2" }, default));
        var reset = (await userService.ResetPasswordAsync(new ManicTimeUser("Bob") { PasswordResetSecret = "r", Password = "p2", Token = "t2", CookieSecret = "c2" }, default))!;
        Assert.Null(reset.PasswordResetSecret);
        Assert.True(hasher.VerifyHashedPassword(reset.Password, "p2"));

        await userService.LockUserAsync(new ManicTimeUser("Bob") { LockSecret = "s2" }, default);
        var hard = (await userService.ResetPasswordHardAsync(new ManicTimeUser("bob") { Password = "p3", Token = "t3", CookieSecret = "c3" }))!;
        Assert.Null(hard.LockSecret);
        Assert.Equal(7, (await userService.SetPrimaryTeamAsync(bob.UserId, 7))!.PrimaryTeamId);
        Assert.Null(await userService.SetPrimaryTeamAsync(999, 7));
    }

    [Fact]
    public async Task Delete_RemovesReferences_AndExpiredResets()
    {
        var services = ProgramContainer.Create(new JObject(), out var dir);
        var userService = services.Get<UserService>();
        var ann = await services.AddUserAsync("Ann", "pw", "t1");
        var ben = await services.AddUserAsync("Ben", "pw", "t2");
        await services.Get<TeamDatabase>().SaveAsync(new Team(0, "Sales", [new TeamMember(ann.UserId), new TeamMember(ben.UserId)]), default);
        await services.Get<ServerRoleDatabase>().SaveAsync(new ServerRole("r", "Role", [ann.UserId, ben.UserId], [Operation.Read]), default);
        using (var updater = await services.Get<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.SetWorkTimeCustomWorkTime([new CustomWorkTime { UserId = ann.UserId }, new CustomWorkTime { UserId = ben.UserId }]);
            await updater.CommitAsync();
        }

        await services.Get<ITimelineService>().SaveTimelineAsync(new Timeline { TimelineKey = "ann", OwnerId = ann.UserId }, default);
        await services.Get<ITimelineService>().SaveTimelineAsync(new Timeline { TimelineKey = "ben", OwnerId = ben.UserId }, default);

        await userService.DeleteAsync(ann.UserId, default);
        await services.Get<IUserDatabase>().SaveAsync(ben.Delete(), default);
        await userService.RemoveAllDeletedUserReferencesAsync(default);

        Assert.True((await ReloadAsync(services, ann)).Deleted);
        Assert.Empty((await services.Get<TeamDatabase>().GetAllAsync(default)).Single().Members);
        Assert.Empty((await services.Get<ServerRoleDatabase>().GetAllAsync(default)).Single(a => a.RoleId == "r").UserIds);
        Assert.Empty(services.Get<GlobalAppSettings>().GetSnapshot().GetWorkTimeCustomWorkTime());
        Assert.Empty(await services.Get<ITimelineService>().GetTimelinesAsync(default));

        var cat = await services.AddUserAsync("Cat", "pw", "t3");
        var dan = await services.AddUserAsync("Dan", "pw", "t4");
        await services.Get<IUserDatabase>().SaveAsync(cat.ForgetPassword("x", DateTime.UtcNow.AddDays(-2)), default);
        await services.Get<IUserDatabase>().SaveAsync(dan.ForgetPassword("y", DateTime.UtcNow.AddHours(-1)), default);
        await userService.RemoveAllExpiredPasswordResetsAsync(default);
        Assert.Null((await ReloadAsync(services, cat)).PasswordResetSecret);
        Assert.Equal("y", (await ReloadAsync(services, dan)).PasswordResetSecret);
    }

    [Fact]
    public async Task RenameDuplicates_AndAllowedOperations()
    {
        var services = ProgramContainer.Create(JObject.Parse("""{"admin":{"username":"Admin","password":"pw"}}"""), out _);
        var userService = services.Get<UserService>();
        await services.Get<LicenseSaver>().SaveLicenseAsync(EntityLocator.Empty);
        foreach (var (sid, name) in new[] { ("S-1", "DOM\\x"), ("S-2", "dom\\X"), ("S-3", "DOM\\x") })
        {
            await userService.GetOrCreateUserAsync(Windows(sid, name), default);
        }

        await userService.RenameDuplicateUsernames(default);
        var names = (await services.Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All)).Where(a => a.UserType == "Windows").Select(a => a.Username);
        Assert.Equal(["DOM\\x", "dom\\X_old", "DOM\\x_old1"], names);

        var admin = await services.AdminAsync();
        var locked = await services.AddUserAsync("Lou", "pw", "t", lockSecret: "s");
        var archived = await services.Get<IUserDatabase>().SaveAsync((await services.AddUserAsync("Arc", "pw", "t2")).Archive(), default);
        var operations = await userService.GetUsersAllowedOperationsAsync([admin, locked, archived], admin.UserId, default);

        Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.ResetPassword], operations[admin.UserId].Order());
        Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.Delete, ServerUserOperation.Archive, ServerUserOperation.Unlock, ServerUserOperation.ResetPassword], operations[locked.UserId].Order());
        Assert.Contains(ServerUserOperation.Unarchive, await userService.GetAllowedOperationsAsync(archived, admin.UserId));
        var windowsUser = (await services.Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All)).First(a => a.UserType == "Windows");
        Assert.DoesNotContain(ServerUserOperation.ResetPassword, await userService.GetAllowedOperationsAsync(windowsUser, admin.UserId));
    }
}
