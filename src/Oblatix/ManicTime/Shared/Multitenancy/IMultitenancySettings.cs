namespace Oblatix.ManicTime.Shared.Multitenancy;

public interface IMultitenancySettings
{
}
