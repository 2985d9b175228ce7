/*
 * Converts between legacy XML text data and name/value pairs, in both directions. Reading parses
 * the XML and lazily yields each child element that has content, under a camel-cased name. It
 * drops IsOvernightActivity and turns a parsable RelatedActivityId into an int. Writing merges
 * dynamic values with an optional related activity id and notes, and emits them as pascal-cased
 * elements under a root named from the schema. The output is one unformatted line, or null when
 * there is nothing to write or the schema is not mapped.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
    /// <summary>
    /// Only these schemas can produce text data, and the value prefixes the root name: for example,
    /// the Tag schema with entity type "Group" gives the root "TagGroupTextData".
    /// </summary>
    private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new Dictionary<string, string>
    {
        {ChangeLogSchemas.Application.Type.Name, "Application"},
        {ChangeLogSchemas.Document.Type.Name, "Document"},
        {ChangeLogSchemas.ComputerUsage.Type.Name, "ComputerUsage"},
        {ChangeLogSchemas.Tag.Type.Name, "Tag"}
    };

    public static IEnumerable<KeyValuePair<string, object>> GetValuesFromTextData(string textData)
    {
        if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
        {
            // Ignore a UTF-8 byte-order mark.
            textData = textData.Substring(1);
        }

        // Because this is an iterator, parsing happens on first enumeration, so malformed XML
        // throws then and not at the call.
        var root = string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root;

        if (root == null)
        {
            yield break;
        }

        foreach (var element in root.Elements())
        {
            // Self-closing elements are skipped, but an element written with separate open and
            // close tags and no content still yields an empty string.
            if (element.IsEmpty)
            {
                continue;
            }

            if (element.Name.LocalName == "IsOvernightActivity")
            {
                continue;
            }

            object value = element.Value;
            // An id that fails to parse is kept as its string; a parsed one matches the int that
            // GetTextData appends.
            if (element.Name.LocalName == "RelatedActivityId" && int.TryParse(element.Value, out var relatedActivityId))
            {
                value = relatedActivityId;
            }

            yield return new KeyValuePair<string, object>(element.Name.LocalName.ToCamelCase(), value);
        }
    }

    public static string GetTextDataFromActivity(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, ExpandoObject other)
    {
        return GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);
    }

    public static string GetTextDataFromGroup(string schemaName, string entityTypeName, ExpandoObject other)
    {
        return GetTextData(schemaName, entityTypeName, null, null, other);
    }

    private static string GetTextData(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, ExpandoObject other)
    {
        // Returns null when there are no dynamic values, no related activity id and no notes, so
        // callers must accept null text data.
        if ((other == null || !other.Any()) && !relatedActivityId.HasValue && activityNotes == null)
        {
            return null;
        }

        // Unmapped schemas return null here, before GetTextDataRootName could throw for them.
        if (!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
        {
            return null;
        }

        // ExpandoObject enumerates as string/object pairs, so dynamic members become element
        // candidates in their own order, ahead of the id and notes.
        IEnumerable<KeyValuePair<string, object>> allValues = other ?? Enumerable.Empty<KeyValuePair<string, object>>();

        if (relatedActivityId.HasValue)
        {
            allValues = allValues.Append(new KeyValuePair<string, object>("RelatedActivityId", relatedActivityId.Value));
        }

        if (activityNotes != null)
        {
            allValues = allValues.Append(new KeyValuePair<string, object>("Notes", activityNotes));
        }

        // A null value yields an empty self-closing element, which GetValuesFromTextData then
        // skips, and duplicate keys yield duplicate elements.
        var elements = allValues.Select(a => new XElement(a.Key.ToPascalCase(), a.Value)).ToArray();
        return elements.Any() ? new XElement(GetTextDataRootName(schemaName, entityTypeName), elements).ToString(SaveOptions.DisableFormatting) : null;
    }

    private static XName GetTextDataRootName(string schemaName, string entityTypeName)
    {
        var prefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);

        if (prefix == null)
        {
            throw new System.InvalidOperationException($"Unknown text data schema name: {schemaName}");
        }

        return prefix + entityTypeName + "TextData";
    }
}
