namespace Oblatix.ManicTime.Server.Exceptions;

public class MustBeCompliantWithLicenseException : Exception
{
    public MustBeCompliantWithLicenseException(string message) : base(message)
    {
    }
}
