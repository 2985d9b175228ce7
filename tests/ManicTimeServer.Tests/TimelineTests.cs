using System.Security;
using Autofac;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;

namespace ManicTimeServer.Tests;

public class TimelineTests
{
    private static readonly DateTimeOffset Day = new(2026, 3, 2, 9, 0, 0, TimeSpan.Zero);

    private static TimelineActivity Tag(int hour, string tag, string? notes = null, bool isVirtual = false) =>
        new(Day.AddHours(hour), Day.AddHours(hour + 1), [tag], notes, isVirtual);

    [Fact]
    public async Task Merge_ImportsTagsOnceAndDeletesTheSource()
    {
        var services = ProgramContainer.Create(JObject.Parse("""{"admin":{"username":"Admin","password":"pw"}}"""), out var dir);
        var admin = await services.AdminAsync();
        var timelines = services.Get<ITimelineService>();
        await timelines.SaveTimelineAsync(new Timeline { TimelineKey = "st", SchemaName = ServerTagTimelineService.SchemaName, OwnerId = admin.UserId, Activities = [Tag(0, "Existing")] }, default);
        var source = new Timeline { TimelineKey = "src", SchemaName = "ManicTime/Tags", OwnerId = admin.UserId, Activities = [Tag(0, "Existing"), Tag(1, "Work", "notes"), Tag(2, "Auto", isVirtual: true)] };

        using var scope = services.SignIn(admin, out var userScope);
        using (userScope)
        {
            for (var i = 0; i < 2; i++)
            {
                await timelines.SaveTimelineAsync(source, default);
                await scope.Resolve<MyTimelinesControllerService>().MergeTimelineIntoServerTagTimelineAsync("src", default);
            }
        }

        var merged = (await timelines.GetTimelineAsync("st", default))!;
        Assert.Equal(["Existing", "Work"], merged.Activities.Select(a => a.Tags.Single()));
        Assert.Equal("notes", merged.Activities[1].Notes);
        Assert.Equal(1, merged.Sequence);
        Assert.Null(await timelines.GetTimelineAsync("src", default));
        Assert.Contains("Timeline src deleted: Merged into server tag timeline", File.ReadAllText(Path.Combine(dir, "Logs", "ManicTimeServer.log")));
    }

    [Fact]
    public async Task Merge_Errors()
    {
        var services = ProgramContainer.Create(JObject.Parse("""{"admin":{"username":"Admin","password":"pw"}}"""), out _);
        var admin = await services.AdminAsync();
        var bob = await services.AddUserAsync("Bob", "pw", "t");
        var timelines = services.Get<ITimelineService>();
        await timelines.SaveTimelineAsync(new Timeline { TimelineKey = "st", SchemaName = ServerTagTimelineService.SchemaName, OwnerId = admin.UserId }, default);
        await timelines.SaveTimelineAsync(new Timeline { TimelineKey = "bobs", SchemaName = "ManicTime/Tags", OwnerId = bob.UserId }, default);

        using (var scope = services.SignIn(admin, out var userScope))
        using (userScope)
        {
            var service = scope.Resolve<MyTimelinesControllerService>();
            await Assert.ThrowsAsync<NotFoundException>(() => service.MergeTimelineIntoServerTagTimelineAsync("none", default));
            await Assert.ThrowsAsync<OperationValidationException>(() => service.MergeTimelineIntoServerTagTimelineAsync("bobs", default));
            await Assert.ThrowsAsync<OperationValidationException>(() => service.MergeTimelineIntoServerTagTimelineAsync("st", default));
        }

        using (var scope = services.SignIn(bob, out var userScope))
        using (userScope)
        {
            await Assert.ThrowsAsync<SecurityException>(() => scope.Resolve<MyTimelinesControllerService>().MergeTimelineIntoServerTagTimelineAsync("bobs", default));
        }
    }

    [Fact]
    public async Task TimelineLock_SecondUpdateWaitsThenGivesUp()
    {
        var locks = ProgramContainer.Create(new JObject(), out _).Get<TimelineLockService>();
        var first = await locks.LockTimelineForUpdateAsync("t", TimeSpan.FromSeconds(1), default);
        var waiting = locks.LockTimelineForUpdateAsync("t", TimeSpan.FromSeconds(5), default);
        await Assert.ThrowsAsync<TimeoutException>(() => locks.LockTimelineForUpdateAsync("t", TimeSpan.FromMilliseconds(100), default));
        Assert.False(waiting.IsCompleted);
        first.Dispose();
        (await waiting).Dispose();
        (await locks.LockTimelineForUpdateAsync("t", TimeSpan.FromMilliseconds(100), default)).Dispose();
    }
}
