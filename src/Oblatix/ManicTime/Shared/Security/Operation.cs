namespace Oblatix.ManicTime.Shared.Security;

public enum Operation
{
    Read,
    AdminAccess,
    ManageSettings,
    EditSettingsTypeDatabase
}
