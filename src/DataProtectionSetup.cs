/*
 * Registers ASP.NET Core data protection with its key ring kept in the FileXmlRepository resolved
 * from the Autofac container and stored through NullXmlEncryptor, so key XML is written without
 * XML-level encryption.
 */
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.Hosting;

internal static class DataProtectionSetup
{
    public static void AddXSecureDataProtection(this IServiceCollection services, IContainer container)
    {
        // On Windows nothing is registered here.
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        services
            .AddDataProtection()
            .AddKeyManagementOptions(options =>
            {
                options.XmlEncryptor = new NullXmlEncryptor();
                options.XmlRepository = container.Resolve<FileXmlRepository>();
            });
    }
}
