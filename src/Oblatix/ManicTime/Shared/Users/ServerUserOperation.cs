namespace Oblatix.ManicTime.Shared.Users;

public enum ServerUserOperation
{
    Edit,
    Delete,
    Archive,
    Unarchive,
    Lock,
    Unlock,
    ResetPassword
}
