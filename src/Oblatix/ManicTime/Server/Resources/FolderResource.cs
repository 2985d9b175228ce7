namespace Oblatix.ManicTime.Server.Resources;

public class FolderResource
{
    public string DisplayName { get; set; } = null!;

    public string Color { get; set; } = null!;

    public string DisplayKey { get; set; } = null!;
}
