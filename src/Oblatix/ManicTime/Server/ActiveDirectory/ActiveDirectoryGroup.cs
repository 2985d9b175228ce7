namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryGroup(string Sid, string Name, ActiveDirectoryUser[]? Users);
