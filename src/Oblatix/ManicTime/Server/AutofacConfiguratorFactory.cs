using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Runtime;

namespace Oblatix.ManicTime.Server;

public static class AutofacConfiguratorFactory
{
    public static AutofacConfigurator Create(GlobalAppSettings appSettings, ServerStartupArguments startupArguments, ServerRuntimeContext runtimeContext)
    {
        return new AutofacConfigurator(appSettings, startupArguments, runtimeContext);
    }
}
