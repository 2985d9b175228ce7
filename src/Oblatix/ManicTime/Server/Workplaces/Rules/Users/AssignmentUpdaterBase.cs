namespace Oblatix.ManicTime.Server.Workplaces.Rules.Users;

public abstract class AssignmentUpdaterBase
{
    public static readonly string ManagerKey = "manager";

    public static readonly string CustomWorkplacesManagerKey = "customWorkplaces.manager";
}
