using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.ManicTime.Server.Plugins.TagSources;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.Tagging.AvailableTagsReading;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTimeServer.Tests;

public class AvailableTagsTests
{
    private static readonly DateTimeOffset Day = new(2026, 3, 2, 9, 0, 0, TimeSpan.Zero);

    private static string Show(AvailableTags tags) => string.Join(";", tags.RecentTags.Select(a => string.Join(",", a.Tags) + "/" + a.Notes));

    [Fact]
    public async Task AvailableTags_RecentApprovedAndExternalInTheUsersContext()
    {
        var services = ProgramContainer.Create(JObject.Parse("""{"approvedTags":["x","y","z"]}"""), out _);
        var ann = await services.AddUserAsync("Ann", "pw", "t1");
        var bob = await services.AddUserAsync("Bob", "pw", "t2");
        await services.Get<ITimelineService>().SaveTimelineAsync(new Timeline
        {
            TimelineKey = "bob-tags", SchemaName = ServerTagTimelineService.SchemaName, OwnerId = bob.UserId, PublishKey = "pk", Sequence = 1,
            Activities = [new(Day, Day.AddHours(1), ["x"]), new(Day.AddHours(1), Day.AddHours(2), ["y"], "n"), new(Day.AddHours(2), Day.AddHours(3), ["x"]), new(Day.AddHours(3), Day.AddHours(4), ["bad"])]
        }, default);
        await services.Get<TagCombinationListDatabase>().SaveAsync(bob.UserId, new StoredTagCombinations { TagCombinations = [new TagCombination(["z"], "ext"), new TagCombination(["nope"], "")] }, default);
        var reader = services.Get<IAvailableTagsReader>();

        using (services.SignIn(ann, out var userScope))
        using (userScope)
        {
            Assert.Equal("x/;y/n", Show(await reader.GetAsync(bob.UserId, false, default)));
            var withExternal = await reader.GetAsync(bob.UserId, true, default);
            Assert.Equal("x/;y/n;z/ext", Show(withExternal));
            Assert.Equal(["x", "y", "z"], withExternal.ApprovedTags);
            Assert.Equal(ann.UserId, services.Get<IUserAccessor>().User.UserId);
            Assert.Same(AvailableTags.Empty, await reader.GetAsync(null, true, default));
            await Assert.ThrowsAsync<NotFoundException>(() => reader.GetAsync(999, false, default));
        }

        using (services.SignIn(bob, out var userScope))
        using (userScope)
        {
            Assert.Equal("x/;y/n", Show(await reader.GetAsync(null, false, default)));
        }
    }

    [Fact]
    public async Task WaitForReport_AtOnceWhenStored_ElseAfterTheTimeout()
    {
        var services = ProgramContainer.Create(new JObject(), out _);
        await services.Get<ITimelineService>().SaveTimelineAsync(new Timeline { TimelineKey = "t", PublishKey = "pk", Sequence = 3 }, default);
        var reports = services.Get<ReportService>();

        var stopwatch = Stopwatch.StartNew();
        await reports.WaitForReportAsync("Activity", "pk", 3, TimeSpan.FromSeconds(5), default);
        Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(1));

        stopwatch.Restart();
        await reports.WaitForReportAsync("Activity", "pk", 4, TimeSpan.FromMilliseconds(500), default);
        Assert.InRange(stopwatch.Elapsed, TimeSpan.FromMilliseconds(450), TimeSpan.FromSeconds(3));
    }
}
