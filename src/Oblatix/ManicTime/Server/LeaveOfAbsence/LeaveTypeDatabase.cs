namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

public class LeaveTypeDatabase
{
}
