namespace Oblatix.ManicTime.Shared.Security;

public record AuthorizationUser(int UserId, bool IsArchived);
