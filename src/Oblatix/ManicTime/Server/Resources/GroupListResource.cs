namespace Oblatix.ManicTime.Server.Resources;

public class GroupListResource
{
    public string Color { get; set; } = null!;

    public string[] GroupIds { get; set; } = [];
}
