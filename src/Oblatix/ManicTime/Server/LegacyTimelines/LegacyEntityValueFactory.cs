/*
 * Builds entity values for legacy folder, group, group list and activity resources. Each property
 * becomes a camel-case key, and the legacy string ids of related folders, groups and group lists
 * become EntityIds looked up in Change dictionaries keyed by those ids. Groups and activities
 * start from values decoded from their XML text data and append resource properties after them. A
 * related id that is missing from its dictionary makes the lookup throw KeyNotFoundException.
 */
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
    public static EntityValues CreateFolder(FolderResource folder)
    {
        return EntityValues.CreateNonNullValues(
            new KeyValuePair<string, object>("name", folder.DisplayName),
            new KeyValuePair<string, object>("color", folder.Color),
            new KeyValuePair<string, object>("key", folder.DisplayKey));
    }

    public static EntityValues CreateGroup(GroupResource group, Dictionary<string, Change> folders)
    {
        // ToArray materializes the lazy XML iterator, so the All check and the later enumeration
        // do not parse the text data twice.
        IEnumerable<KeyValuePair<string, object>> values = LegacyEntityTextDataHelper.GetValuesFromTextData(group.TextData).ToArray();

        // The display name is added only when the decoded text data has no non-null "name" entry,
        // so a name stored in text data takes precedence.
        if (values.All(a => a.Key != "name" || a.Value == null))
        {
            values = values.Append(new KeyValuePair<string, object>("name", group.DisplayName));
        }

        values = values
            .Append(new KeyValuePair<string, object>("color", group.Color))
            .Append(new KeyValuePair<string, object>("skipColor", group.SkipColor))
            .Append(new KeyValuePair<string, object>("icon16", group.Icon16))
            .Append(new KeyValuePair<string, object>("icon32", group.Icon32))
            .Append(new KeyValuePair<string, object>("folderId", group.FolderId == null ? (int?)null : folders[group.FolderId].EntityId))
            .Append(new KeyValuePair<string, object>("key", group.DisplayKey));

        return EntityValues.CreateNonNullValues(values.ToArray());
    }

    public static EntityValues CreateGroupList(GroupListResource groupList, Dictionary<string, Change> groups)
    {
        return EntityValues.CreateNonNullValues(
            new KeyValuePair<string, object>("color", groupList.Color),
            new KeyValuePair<string, object>("groupIds", groupList.GroupIds.Select(a => groups[a].EntityId).ToArray()));
    }

    public static EntityValues CreateActivity(ActivityResource activity, bool setName, Dictionary<string, Change> groups, Dictionary<string, Change> groupLists)
    {
        var timeInterval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);

        // An interval that CreateValidOrNull rejects makes the method return null instead of
        // entity values, so callers must handle a null result.
        if (timeInterval == null)
        {
            return null;
        }

        // Text-data entries come first, so a key decoded from XML can appear again alongside the
        // appended ones, such as a second "name".
        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData)
            .Append(new KeyValuePair<string, object>("name", setName ? activity.DisplayName : null))
            .Append(new KeyValuePair<string, object>("groupId", activity.GroupId == null ? (int?)null : groups[activity.GroupId].EntityId))
            .Append(new KeyValuePair<string, object>("groupListId", activity.GroupListId == null ? (int?)null : groupLists[activity.GroupListId].EntityId))
            .Append(new KeyValuePair<string, object>("isActive", activity.IsActive))
            .Append(timeInterval.CreateFieldValue())
            .ToArray();

        return EntityValues.CreateNonNullValues(values);
    }
}
