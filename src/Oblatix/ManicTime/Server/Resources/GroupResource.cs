namespace Oblatix.ManicTime.Server.Resources;

public class GroupResource
{
    public string TextData { get; set; } = null!;

    public string DisplayName { get; set; } = null!;

    public string Color { get; set; } = null!;

    public bool? SkipColor { get; set; }

    public string Icon16 { get; set; } = null!;

    public string Icon32 { get; set; } = null!;

    public string? FolderId { get; set; }

    public string DisplayKey { get; set; } = null!;
}
