namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryUser(string Sid, string Name, string? UserPrincipalName);
