namespace Oblatix.ManicTime.Shared;

public class OperationValidationException : Exception
{
    public OperationValidationException(string message) : base(message)
    {
    }
}
