using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace ManicTimeServer.Tests;

public class PrimaryTeamTests
{
    private static async Task<int?> PrimaryTeamAsync(IServiceProvider services, ServerUser user) =>
        (await services.Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserId(user.UserId))).Single().PrimaryTeamId;

    private static int Runs(string dir) =>
        File.ReadAllText(Path.Combine(dir, "Logs", "ManicTimeServer.log")).Split("Primary teams updated for").Length - 1;

    private static async Task WaitForAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100 && !await condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    [Fact]
    public async Task TeamSave_UpdatesPrimaryTeams()
    {
        var services = ProgramContainer.Create(new JObject(), out _);
        var ann = await services.AddUserAsync("Ann", "pw", "t1");
        var ben = await services.AddUserAsync("Ben", "pw", "t2");

        var team = await services.Get<TeamDatabase>().SaveAsync(new Team(0, "Sales", [new TeamMember(ann.UserId), new TeamMember(ben.UserId, "laptop")]), default);
        await WaitForAsync(async () => await PrimaryTeamAsync(services, ann) != null);

        Assert.Equal(team.TeamId, await PrimaryTeamAsync(services, ann));
        Assert.Null(await PrimaryTeamAsync(services, ben));
    }

    [Fact]
    public async Task Rules_KeepValidTeam_LowestOtherwise_Debounce_NoRunAfterStop()
    {
        var services = ProgramContainer.Create(new JObject(), out var dir);
        var teams = services.Get<TeamDatabase>();
        var ann = await services.AddUserAsync("Ann", "pw", "t1");
        var first = await teams.SaveAsync(new Team(0, "First", [new TeamMember(ann.UserId)]), default);
        var second = await teams.SaveAsync(new Team(0, "Second", [new TeamMember(ann.UserId)]), default);
        await WaitForAsync(() => Task.FromResult(Runs(dir) == 1));
        Assert.Equal(first.TeamId, await PrimaryTeamAsync(services, ann));

        await services.Get<IUserDatabase>().SaveAsync((await services.Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserId(ann.UserId))).Single().SetPrimaryTeamId(second.TeamId), default);
        await teams.SaveAsync(first with { Name = "First!" }, default);
        await teams.SaveAsync(first with { Name = "First!!" }, default);
        await WaitForAsync(() => Task.FromResult(Runs(dir) == 2));
        await Task.Delay(1500);
        Assert.Equal(2, Runs(dir));
        Assert.Equal(second.TeamId, await PrimaryTeamAsync(services, ann));

        await teams.SaveAsync(second with { Members = [] }, default);
        await WaitForAsync(async () => await PrimaryTeamAsync(services, ann) == first.TeamId);
        Assert.Equal(first.TeamId, await PrimaryTeamAsync(services, ann));

        await services.Get<StartupServiceController>().StopAllServicesAsync(TimeSpan.FromSeconds(10), default);
        var runs = Runs(dir);
        await teams.SaveAsync(first with { Members = [] }, default);
        await Task.Delay(1500);
        Assert.Equal(runs, Runs(dir));
        Assert.Equal(first.TeamId, await PrimaryTeamAsync(services, ann));
    }

    [Fact]
    public void GroupByPrimaryTeam_LeavesOutUsersWithoutOne()
    {
        var sales = new Team(1, "Sales", []);
        var users = new[] { new ServerUser { UserId = 1, PrimaryTeamId = 1 }, new ServerUser { UserId = 2 }, new ServerUser { UserId = 3, PrimaryTeamId = 9 } };

        var groups = users.GroupByPrimaryTeam(a => a, new Dictionary<int, Team> { [1] = sales }).ToArray();

        Assert.Equal(sales, groups.Single().Key);
        Assert.Equal([1], groups.Single().Select(a => a.UserId));
    }
}
