namespace Oblatix.ManicTime.Shared.Runtime;

/// <summary>
/// The process the server runs in; handed from the start to the container.
/// </summary>
public class ServerRuntimeContext
{
}
