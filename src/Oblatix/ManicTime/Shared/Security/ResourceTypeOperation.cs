namespace Oblatix.ManicTime.Shared.Security;

public record ResourceTypeOperation(ResourceType ResourceType, Operation Operation);
