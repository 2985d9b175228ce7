/*
 * Registers WindowsActiveDirectoryApi as the single shared IActiveDirectoryApi, but only on
 * Windows; on other systems the builder is returned unchanged.
 */
using Autofac;
using System;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
    public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
    {
        if (OperatingSystem.IsWindows())
        {
            builder.RegisterType<WindowsActiveDirectoryApi>()
                .As<IActiveDirectoryApi>().SingleInstance();
        }

        return builder;
    }
}
