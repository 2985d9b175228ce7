using System.Dynamic;
using Oblatix.ManicTime.Server.LegacyTimelines;
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

namespace ManicTimeServer.Tests;

public class LegacyTimelineTests
{
    private static readonly Dictionary<string, Change> Folders = new() { ["f1"] = new Change(11) };
    private static readonly Dictionary<string, Change> Groups = new() { ["g1"] = new Change(21), ["g2"] = new Change(22) };
    private static readonly Dictionary<string, Change> GroupLists = new() { ["l1"] = new Change(31) };

    private static string Describe(EntityValues values) =>
        string.Join("; ", values.Values.Select(a => a.Key + "=" + (a.Value is int[] ids ? string.Join(",", ids) : a.Value)));

    [Fact]
    public void Create_FolderGroupGroupListActivity()
    {
        Assert.Equal("name=Work; key=W", Describe(LegacyEntityValueFactory.CreateFolder(new FolderResource { DisplayName = "Work", DisplayKey = "W" })));

        var group = new GroupResource { TextData = "<ApplicationGroupTextData><Name>Real</Name><Path>c:\\x</Path></ApplicationGroupTextData>", DisplayName = "Shown", Color = "red", SkipColor = true, FolderId = "f1" };
        Assert.Equal("name=Real; path=c:\\x; color=red; skipColor=True; folderId=11", Describe(LegacyEntityValueFactory.CreateGroup(group, Folders)));
        group.TextData = null!;
        Assert.Equal("name=Shown; color=red; skipColor=True; folderId=11", Describe(LegacyEntityValueFactory.CreateGroup(group, Folders)));

        Assert.Equal("color=blue; groupIds=22,21", Describe(LegacyEntityValueFactory.CreateGroupList(new GroupListResource { Color = "blue", GroupIds = ["g2", "g1"] }, Groups)));

        var start = new DateTimeOffset(2026, 1, 2, 8, 0, 0, TimeSpan.FromHours(1));
        var activity = new ActivityResource { StartTime = start, EndTime = start.AddHours(1), TextData = "<TagActivityTextData><Notes>n</Notes></TagActivityTextData>", DisplayName = "Coding", GroupId = "g1", GroupListId = "l1", IsActive = true };
        var values = LegacyEntityValueFactory.CreateActivity(activity, true, Groups, GroupLists);
        Assert.Equal($"notes=n; name=Coding; groupId=21; groupListId=31; isActive=True; timeInterval={new ActivityTimeInterval(start, start.AddHours(1))}", Describe(values));
        Assert.DoesNotContain(LegacyEntityValueFactory.CreateActivity(activity, false, Groups, GroupLists).Values, a => a.Key == "name");

        activity.EndTime = start.AddSeconds(-1);
        Assert.Null(LegacyEntityValueFactory.CreateActivity(activity, true, Groups, GroupLists));
    }

    [Fact]
    public void TextData_WrittenForKnownSchemasAndReadBack()
    {
        dynamic other = new ExpandoObject();
        other.path = "c:\\a";
        var text = LegacyEntityTextDataHelper.GetTextDataFromActivity("ManicTime/Documents", "Activity", 5, "some notes", (ExpandoObject)other);
        Assert.Equal("<DocumentActivityTextData><Path>c:\\a</Path><RelatedActivityId>5</RelatedActivityId><Notes>some notes</Notes></DocumentActivityTextData>", text);

        var values = LegacyEntityTextDataHelper.GetValuesFromTextData("\uFEFF" + text.Replace("</Notes>", "</Notes><IsOvernightActivity>true</IsOvernightActivity><Empty />")).ToArray();
        Assert.Equal(["path", "relatedActivityId", "notes"], values.Select(a => a.Key));
        Assert.Equal(5, values[1].Value);

        Assert.Equal("<TagGroupTextData><Path>c:\\a</Path></TagGroupTextData>", LegacyEntityTextDataHelper.GetTextDataFromGroup("ManicTime/Tags", "Group", (ExpandoObject)other));
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup("Other/Schema", "Group", (ExpandoObject)other));
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup("ManicTime/Tags", "Group", new ExpandoObject()));
        Assert.Empty(LegacyEntityTextDataHelper.GetValuesFromTextData(""));
    }
}
