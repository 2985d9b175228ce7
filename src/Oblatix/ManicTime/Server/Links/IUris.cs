namespace Oblatix.ManicTime.Server.Links;

public interface IUris
{
    string Token();
}
