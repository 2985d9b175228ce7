using System.ComponentModel.DataAnnotations;
using System.Security;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.Screenshots.Storage;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Entities;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.ManicTime.Shared.Users;
using SkiaSharp;

namespace ManicTimeServer.Tests;

public class ScreenshotTests
{
    private static readonly DateTimeOffset T1 = new(2026, 3, 2, 9, 0, 0, TimeSpan.FromHours(1));

    private static async Task<(AutofacServiceProvider Services, ServerUser Ann, string Dir)> ArrangeAsync()
    {
        var services = ProgramContainer.Create(JObject.Parse("""{"screenshots":{"enabled":true}}"""), out _);
        var ann = await services.AddUserAsync("Ann", "pw", "t1");
        await services.Get<TimelineEnvironmentDatabase>().SaveAsync(new TimelineEnvironment(ann.UserId, new TimelineEnvironmentInfo("env1")), default);
        await services.Get<TimelineEnvironmentDatabase>().SaveAsync(new TimelineEnvironment(ann.UserId, new TimelineEnvironmentInfo("env2")), default);
        await services.Get<ScreenshotsDatabase>().SaveAsync(new ScreenshotsDocument(ann.UserId, "env1", "st1"), default);
        await services.Get<ITimelineService>().SaveTimelineAsync(new Timeline { TimelineKey = "tl", OwnerId = ann.UserId, EnvironmentId = "env1" }, default);
        var dir = services.Get<ScreenshotStorageService>().GetStorageDir(ann.UserId, "st1");
        Directory.CreateDirectory(dir);
        using var bitmap = new SKBitmap(400, 300);
        bitmap.Erase(SKColors.CornflowerBlue);
        var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
        for (var i = 0; i < 3; i++)
        {
            File.WriteAllBytes(Path.Combine(dir, CaptureFileHelper.BuildFileName(T1.AddHours(i), 400, 300, png.Length, i == 1, ".png")), png);
        }

        return (services, ann, dir);
    }

    [Fact]
    public async Task DayList_AndThumbnails()
    {
        var (services, ann, dir) = await ArrangeAsync();
        var bob = await services.AddUserAsync("Bob", "pw", "t2");
        using var scope = services.SignIn(ann, out var userScope);
        using (userScope)
        {
            var service = scope.Resolve<ScreenshotsService>();
            var helper = scope.Resolve<ScreenshotHelper>();

            var day = await service.GetScreenshotsForDay("env1", T1.AddHours(-1), T1.AddHours(1.5), null, helper.GetScreenshotsAsync, default);
            Assert.Equal("env1", day.EnvironmentId);
            Assert.NotNull(day.UpdatedTimestamp);
            Assert.Equal([false, true], day.Updates!.Select(a => a.ApplicationChanged));
            var first = day.Updates![0];
            Assert.Equal((new DateTime(2026, 3, 2, 9, 0, 0), 400, 1), (first.Time!.Value.Value, first.Size!.Width, first.UtcOffset));
            Assert.StartsWith($"/screenshots/{ann.UserId}/st1/2026-03-02_09-00-00+0100_400x300_", first.Url);
            Assert.EndsWith(".thumbnail.png", first.ThumbnailUrl);
            await Assert.ThrowsAsync<NotFoundException>(() => service.GetScreenshotsForDay("none", null, null, null, helper.GetScreenshotsAsync, default));
            await Assert.ThrowsAsync<NotFoundException>(() => service.GetScreenshotsForDay("env2", null, null, null, helper.GetScreenshotsAsync, default));

            var thumbnails = await service.GenerateThumbnails(first.Url + "?v=1," + day.Updates![1].Url, "env1", helper.GenerateThumbnailsAsync, default);
            Assert.Equal(day.Updates.Select(a => a.ThumbnailUrl), thumbnails.Updates!.Select(a => a.ThumbnailUrl));
            using var thumbnail = SKBitmap.Decode(Path.Combine(dir, Path.GetFileName(first.ThumbnailUrl)));
            Assert.Equal((200, 150), (thumbnail.Width, thumbnail.Height));
            await Assert.ThrowsAsync<OperationValidationException>(() => service.GenerateThumbnails("/x/not-a-capture.png", "env1", helper.GenerateThumbnailsAsync, default));
        }

        using var bobScope = services.SignIn(bob, out var bobUserScope);
        using (bobUserScope)
        {
            await Assert.ThrowsAsync<SecurityException>(() => bobScope.Resolve<ScreenshotsService>().GetScreenshotsForDay("env1", null, null, null, bobScope.Resolve<ScreenshotHelper>().GetScreenshotsAsync, default));
        }
    }

    [Fact]
    public async Task Delete_OneAndRanges_OnlyWhileEnabled()
    {
        var (services, ann, dir) = await ArrangeAsync();
        string Name(int hour) => Path.GetFileName(Directory.GetFiles(dir).Single(a => a.Contains($"_{9 + hour:00}-00-00+0100")));
        using var scope = services.SignIn(ann, out var userScope);
        using (userScope)
        {
            var service = scope.Resolve<ScreenshotsService>();
            var first = Name(0);
            File.WriteAllBytes(Path.Combine(dir, first.Replace(".png", ".thumbnail.png")), [1]);

            await service.DeleteScreenshot(new DeleteThumbnailViewModel { EnvironmentId = "env1", Image = "/screenshots/x/" + first + "?x=1" }, default);
            Assert.Equal(2, Directory.GetFiles(dir).Length);
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteScreenshot(new DeleteThumbnailViewModel { EnvironmentId = "none", Image = first }, default));
            await Assert.ThrowsAsync<NotFoundException>(() => service.DeleteScreenshot(new DeleteThumbnailViewModel { EnvironmentId = "env2", Image = first }, default));
            await Assert.ThrowsAsync<ValidationException>(() => service.DeleteScreenshot(new DeleteThumbnailViewModel { EnvironmentId = "env1", Image = "bad.png" }, default));
            await Assert.ThrowsAsync<ArgumentNullException>(() => service.DeleteScreenshotsInRange([], null!, default));

            var second = T1.AddHours(1).ToUnixTimeMilliseconds();
            await service.DeleteScreenshotsInRange([new Interval<long>(second, second)], ["tl"], default);
            Assert.Equal([Name(2)], Directory.GetFiles(dir).Select(Path.GetFileName));

            var reader = await services.AddUserAsync("Bob", "pw", "t2");
            await services.Get<ServerRoleDatabase>().SaveAsync(new ServerRole("readers", "Readers", [reader.UserId], [Operation.Read]), default);
            using (var readerScope = services.SignIn(reader, out var readerUserScope))
            using (readerUserScope)
            {
                var readerService = readerScope.Resolve<ScreenshotsService>();
                await Assert.ThrowsAsync<SecurityException>(() => readerService.DeleteScreenshotsInRange([new Interval<long>(second, T1.AddHours(2).ToUnixTimeMilliseconds())], ["tl"], default));
                await Assert.ThrowsAsync<SecurityException>(() => readerService.DeleteScreenshot(new DeleteThumbnailViewModel { EnvironmentId = "env1", Image = Name(2) }, default));
            }

            Assert.Single(Directory.GetFiles(dir));

            using (var updater = await services.Get<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
            {
                updater.SetScreenshotsEnabled(false);
                await updater.CommitAsync();
            }

            await Assert.ThrowsAsync<ValidationException>(() => service.DeleteScreenshotsInRange([new Interval<long>(0, long.MaxValue / 2)], ["tl"], default));
            await Assert.ThrowsAsync<ValidationException>(() => service.DeleteScreenshot(new DeleteThumbnailViewModel { EnvironmentId = "env1", Image = Name(2) }, default));
            Assert.Single(Directory.GetFiles(dir));
        }
    }

    [Fact]
    public void CaptureFileName_RoundTrip()
    {
        var time = new DateTimeOffset(2026, 12, 31, 23, 59, 58, TimeSpan.FromHours(-5.5));
        var name = CaptureFileHelper.BuildFileName(time, 1920, 1080, 123456, true, ".jpg", thumbnail: true);
        Assert.Equal("2026-12-31_23-59-58-0530_1920x1080_123456_1.thumbnail.jpg", name);
        Assert.True(CaptureFileHelper.TryParseFileName(name, out var parsed, out var width, out var height, out var size, out var changed, out var suffix, out var thumbnail));
        Assert.Equal((time, 1920, 1080, 123456L, true, ".jpg", ".thumbnail"), (parsed, width, height, size, changed, suffix, thumbnail));
        Assert.False(CaptureFileHelper.TryParseFileName("2026-12-31_23-59-58+2000_1x1_1_0.png", out _, out _, out _, out _, out _, out _, out _));
        Assert.False(CaptureFileHelper.TryParseFileName("2026-13-31_23-59-58+0000_1x1_1_0.png", out _, out _, out _, out _, out _, out _, out _));
    }
}
