using System.Net;
using System.Security;
using System.Xml.Linq;
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace ManicTimeServer.Tests;

public class SignInTests
{
    private static readonly JObject AdminSettings = JObject.Parse("""{"admin":{"username":"Admin","password":"pw1"},"screenshots":{"enabled":true,"keepDays":7}}""");

    [Fact]
    public async Task Token_GrantsAndErrors()
    {
        using var server = ServerProcess.Start((JObject)AdminSettings.DeepClone());

        var ok = await server.PostTokenAsync("admin", "pw1");
        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
        Assert.Matches("^[0-9a-f]{64}$", (string)JObject.Parse(await ok.Content.ReadAsStringAsync())["token"]!);
        Assert.Contains("invalid_grant", await (await server.PostTokenAsync("admin", "wrong")).Content.ReadAsStringAsync());
        Assert.Contains("unsupported_grant_type", await (await server.PostTokenAsync("admin", "pw1", "client_credentials")).Content.ReadAsStringAsync());
        Assert.Contains("invalid_request", await (await server.PostTokenAsync("admin", "")).Content.ReadAsStringAsync());
        var get = await server.Client.GetAsync("/api/token");
        Assert.Equal(HttpStatusCode.BadRequest, get.StatusCode);
        Assert.Contains("invalid_request", await get.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Bearer_LetsTheUserIn_OthersGetTheHomeResource()
    {
        using var server = ServerProcess.Start((JObject)AdminSettings.DeepClone());
        using var admin = await server.SignInAsync("admin", "pw1");

        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/ui-api/screenshotsSettings")).StatusCode);

        foreach (var authorization in new[] { null, "Bearer wrong" })
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/ui-api/screenshotsSettings");
            request.Headers.Accept.ParseAdd(authorization == null ? "application/json, text/json" : "application/json");
            if (authorization != null)
            {
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }

            var response = await server.Client.SendAsync(request);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("Bearer", response.Headers.WwwAuthenticate.Single().Scheme);
            var link = JObject.Parse(await response.Content.ReadAsStringAsync())["links"]![0]!;
            Assert.Equal("manictime/token", (string?)link["rel"]);
            Assert.Equal(server.Url + "/api/token", (string?)link["href"]);
        }
    }

    [Fact]
    public async Task AddAdmin_FromArguments_OnceAndWithoutUsernameIsAnError()
    {
        var dir = ServerProcess.Prepare(new JObject());

        for (var i = 0; i < 2; i++)
        {
            using var server = ServerProcess.StartIn(dir, "--addadmin", "--username", "Root", "--password", "secret");
            Assert.Equal(HttpStatusCode.OK, (await server.PostTokenAsync("root", "secret")).StatusCode);
        }

        var users = await ProgramContainer.CreateIn(dir).Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All);
        Assert.Equal("root", users.Single().UserKey);

        using var failing = ServerProcess.StartIn(dir, "--addadmin", "--password", "secret");
        Assert.Equal(1, failing.Stop());
        Assert.Contains("AddAdministratorStartupService: Error", failing.Log);
    }

    [Fact]
    public async Task ScreenshotSettings_ReadWriteAndForbidden()
    {
        var dir = ServerProcess.Prepare((JObject)AdminSettings.DeepClone());
        var services = ProgramContainer.CreateIn(dir);
        await services.AddUserAsync("Bob", "bobpw", "bobtoken");
        await services.AddUserAsync("Lou", "loupw", "loutoken", lockSecret: "x");
        using var restarted = ServerProcess.StartIn(dir);
        using var admin = await restarted.SignInAsync("admin", "pw1");
        using var bob = await restarted.SignInAsync("bob", "bobpw");

        Assert.Equal("""{"enabled":true,"keepDays":7}""", await admin.GetStringAsync("/ui-api/screenshotsSettings"));
        (await admin.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false&daysLimitValue=30", null)).EnsureSuccessStatusCode();
        Assert.Equal("""{"enabled":true,"dir":"/shots","keepDays":30}""", await admin.GetStringAsync("/ui-api/screenshotsSettings"));
        Assert.Contains("/shots", File.ReadAllText(Path.Combine(restarted.Dir, "Data", "ServerSettings.json")));
        (await admin.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=false&isPathDefault=true", null)).EnsureSuccessStatusCode();
        Assert.Equal("""{"enabled":false,"dir":"/shots","keepDays":30}""", await admin.GetStringAsync("/ui-api/screenshotsSettings"));

        Assert.Equal(HttpStatusCode.Forbidden, (await bob.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=false", null)).StatusCode);

        Assert.Contains("invalid_grant", await (await restarted.PostTokenAsync("lou", "loupw")).Content.ReadAsStringAsync());
        var lockedRequest = new HttpRequestMessage(HttpMethod.Get, "/ui-api/screenshotsSettings");
        lockedRequest.Headers.TryAddWithoutValidation("Authorization", "Bearer loutoken");
        Assert.Equal(HttpStatusCode.Unauthorized, (await restarted.Client.SendAsync(lockedRequest)).StatusCode);
    }

    [Fact]
    public async Task AuthorizationReader_AdministratorsNoRoleArchivedAndTeamScope()
    {
        var services = ProgramContainer.Create((JObject)AdminSettings.DeepClone(), out _);
        var users = services.Get<IUserDatabase>();
        var admin = (await users.GetAsync(UserDatabaseQuery.All)).Single();
        var bob = await services.AddUserAsync("Bob", "pw", "t1");
        var carl = await services.AddUserAsync("Carl", "pw", "t2");
        var dora = await services.AddUserAsync("Dora", "pw", "t3");
        var team = await services.Get<TeamDatabase>().SaveAsync(new Team(0, "Sales", [new TeamMember(carl.UserId), new TeamMember(dora.UserId, "laptop")]), CancellationToken.None);
        await services.Get<ServerRoleDatabase>().SaveAsync(new ServerRole("lead", "Team lead", [bob.UserId], [Operation.Read], team.TeamId), CancellationToken.None);
        var reader = services.Get<AuthorizationReader>();

        var adminToken = await reader.CreateAuthorizationTokenAsync(new AuthorizationUser(admin.UserId, false));
        var archivedToken = await reader.CreateAuthorizationTokenAsync(new AuthorizationUser(admin.UserId, true));
        var bobToken = await reader.CreateAuthorizationTokenAsync(new AuthorizationUser(bob.UserId, false));
        var carlToken = await reader.CreateAuthorizationTokenAsync(new AuthorizationUser(carl.UserId, false));

        Assert.Equal(Enum.GetValues<Operation>().ToHashSet(), adminToken.GetAuthorizedOperations());
        Assert.True(await reader.IsAuthorizedAsync(adminToken, bob.UserId, Operation.ManageSettings));
        Assert.Empty(archivedToken.GetAuthorizedOperations());
        Assert.False(await reader.IsAuthorizedAsync(carlToken, null, Operation.Read));
        Assert.Throws<SecurityException>(() => carlToken.AssertAuthorized(Operation.Read));

        Assert.True(await reader.IsAuthorizedAsync(bobToken, carl.UserId, Operation.Read));
        Assert.False(await reader.IsAuthorizedAsync(bobToken, dora.UserId, Operation.Read));
        Assert.False(await reader.IsAuthorizedAsync(bobToken, carl.UserId, Operation.AdminAccess));
        Assert.Equal([carl.UserId], (await reader.GetTargetUsersForOperationAsync(new AuthorizationUser(bob.UserId, false), Operation.Read, CancellationToken.None)).Select(a => a.UserId));
        Assert.Equal(4, (await reader.GetTargetUsersForOperationAsync(new AuthorizationUser(admin.UserId, false), Operation.Read, CancellationToken.None)).Length);
        Assert.Empty(await reader.GetTargetUsersForOperationAsync(new AuthorizationUser(carl.UserId, false), Operation.Read, CancellationToken.None));
        Assert.Equal([admin.UserId], (await reader.GetAuthorizedUsersAsync(ResourceKey.Global, Operation.AdminAccess, [admin, bob, carl])).Select(a => a.UserId));
        Assert.Equal([bob.UserId], (await reader.GetAuthorizedUsersAsync(ResourceKey.Team(team.TeamId), Operation.Read, [admin, bob, carl])).Select(a => a.UserId));
    }

    [Fact]
    public void DataProtection_KeysEncryptedOnDiskReadBackAndBadFilesKept()
    {
        var services = ProgramContainer.Create(new JObject(), out var dir);
        var container = (IContainer)services.LifetimeScope;
        IDataProtectionProvider NewProvider()
        {
            var collection = new ServiceCollection();
            collection.AddXSecureDataProtection(container);
            return collection.BuildServiceProvider().GetRequiredService<IDataProtectionProvider>();
        }

        var protectedText = NewProvider().CreateProtector("test").Protect("hello");
        var keyFile = Directory.GetFiles(Path.Combine(dir, "Data", "DataProtection"), "*.xml").Single();
        Assert.DoesNotContain("<key", File.ReadAllText(keyFile));
        Assert.Equal("hello", NewProvider().CreateProtector("test").Unprotect(protectedText));

        var badFile = Path.Combine(dir, "Data", "DataProtection", "bad.xml");
        File.WriteAllText(badFile, "not encrypted");
        var repository = services.Get<FileXmlRepository>();
        Assert.Single(repository.GetAllElements());
        Assert.True(File.Exists(badFile));
        Assert.Contains("Reading data protection key from " + badFile + " failed", File.ReadAllText(Path.Combine(dir, "Logs", "ManicTimeServer.log")));
        Assert.Throws<InvalidOperationException>(() => repository.StoreElement(new XElement("key"), "../evil"));
    }
}
