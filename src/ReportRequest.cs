/*
 * Defines immutable report request records: an entity locator plus options, with a shared default.
 * A locator is either of All kind or a Pair of two trimmed values. Join renders a locator as text
 * using resource strings, and Parse builds one from text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;

internal record ReportRequest(
    EntityLocator Locator,
    ReportOptions Options)
{
    public static readonly ReportRequest Default = new(
        EntityLocator.Empty,
        new ReportOptions(
            false,
            null,
            10,
            null));
}

internal record ReportOptions(bool Enabled, DateOnly? Day, int? Limit, string? Label);

internal record EntityLocator(EntityLocatorKind Kind, string? First, string? Second)
{
    /// <summary>
    /// These initializers replace the raw constructor values, so every instance, including those
    /// from Create, Parse and Empty, holds trimmed text or null.
    /// </summary>
    public string? First { get; } = First != null ? First.Trim() : null;

    public string? Second { get; } = Second != null ? Second.Trim() : null;

    public static EntityLocator Create(string? first, string? second)
    {
        return new EntityLocator(EntityLocatorKind.Pair, first, second);
    }

    public string Join()
    {
        if (this.Kind == EntityLocatorKind.All)
        {
            return ResourceStrings.GetString(23709);
        }

        // A Pair whose First or Second is null, empty or only whitespace (trimmed to empty) joins
        // to an empty string, as does any other kind.
        if (this.Kind == EntityLocatorKind.Pair)
        {
            if (!string.IsNullOrEmpty(this.First))
            {
                if (!string.IsNullOrEmpty(this.Second))
                {
                    return this.First + ResourceStrings.GetString(23707) + this.Second;
                }
            }
        }

        return string.Empty;
    }

    public static EntityLocator? Parse(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        if (value == ResourceStrings.GetString(23701))
        {
            return new EntityLocator(EntityLocatorKind.All, null, null);
        }

        var parts = value.Split(ResourceStrings.GetString(23699), StringSplitOptions.None);
        return new EntityLocator(EntityLocatorKind.Pair, parts[0], parts[1]);
    }

    public static readonly EntityLocator Empty = new(EntityLocatorKind.All, null, null);
}
