namespace Oblatix.ManicTime.Server.Resources.V3;

public class V3HomeResource
{
    public V3Link[] Links { get; set; } = [];
}
