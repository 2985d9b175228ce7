using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Microsoft.Extensions.DependencyInjection;

internal class WebCatApiKeyHashProvider : IWebCatApiKeyProvider
{
    private readonly LicenseSnapshotReader _licenseSnapshotReader;
    private readonly DocumentVersionTokenProvider _documentVersionTokenProvider;
    private readonly HashAlgorithm _md5Hash = MD5.Create();

    public WebCatApiKeyHashProvider(IServiceProvider serviceProvider)
    {
        _licenseSnapshotReader = serviceProvider.GetRequiredService<LicenseSnapshotReader>();
        _documentVersionTokenProvider = serviceProvider.GetRequiredService<DocumentVersionTokenProvider>();
    }

    public async Task<string> GetApiKeyAsync()
    {
        var licenseInfo = _licenseSnapshotReader.ReadLicenseSnapshot();

        if (licenseInfo == null || licenseInfo.Options.Enabled)
        {
            return null;
        }

        if (licenseInfo.Locator.Kind == EntityLocatorKind.All)
        {
            return await _documentVersionTokenProvider.GetVersionTokenAsync();
        }

        return Convert.ToBase64String(_md5Hash.ComputeHash(Encoding.UTF8.GetBytes(licenseInfo.Locator.Second)));
    }
}
