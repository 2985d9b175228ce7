namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

public class AnnualLeaveDatabase
{
}
