namespace Oblatix.ManicTime.Shared.Users;

public enum UserActiveStatus
{
    Active,
    Archived
}
