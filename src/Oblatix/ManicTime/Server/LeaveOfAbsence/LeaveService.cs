namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

public class LeaveService
{
}
