using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Security;

public interface IUserAccessor
{
    ServerUser User { get; }
}
