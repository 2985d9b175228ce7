namespace Oblatix.ManicTime.Shared.Multitenancy;

/// <summary>
/// The server has one, global tenant.
/// </summary>
public class MultitenancySettings : IMultitenancySettings
{
}
