namespace Oblatix.ManicTime.Server.Workplaces.Rules.Users;

public class AssignmentUpdaterFactory
{
}
