using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTimeServer.Tests;

public class WebCatTests
{
    [Fact]
    public async Task Cloud_KeyFromSettings_RereadAfterCommit()
    {
        var services = ProgramContainer.Create(JObject.Parse("""{"automaticCategoryAssignment":{"apiKey":"k1"}}"""), out var dir);
        var provider = services.Get<IWebCatApiKeyProvider>();
        Assert.IsType<CloudWebCatApiKeyProvider>(provider);
        Assert.Equal("k1", await provider.GetApiKeyAsync());

        using (var updater = await services.Get<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("automaticCategoryAssignment.apiKey", "k2");
            await updater.CommitAsync();
        }

        Assert.Equal("k2", await provider.GetApiKeyAsync());
        Assert.Contains("WebCat API key has been set", File.ReadAllText(Path.Combine(dir, "Logs", "ManicTimeServer.log")));
    }

    [Fact]
    public async Task Hash_NoLicenceNull_TrialVersionToken()
    {
        var services = ProgramContainer.Create(new JObject(), out _);
        Assert.Null(await services.Get<IWebCatApiKeyProvider>().GetApiKeyAsync());
        await services.Get<LicenseSaver>().SaveLicenseAsync(EntityLocator.Empty);
        Assert.Null(await services.Get<IWebCatApiKeyProvider>().GetApiKeyAsync());

        services = ProgramContainer.Create(new JObject(), out _);
        await services.Get<LicenseSaver>().SaveLicenseAsync(EntityLocator.Empty);
        await services.AddUserAsync("Ann", "pw", "t");
        var provider = services.Get<IWebCatApiKeyProvider>();
        Assert.IsType<WebCatApiKeyHashProvider>(provider);
        var token = await provider.GetApiKeyAsync();

        var parts = token.Split('.');
        Assert.Equal(Convert.ToBase64String(BitConverter.GetBytes(DateOnly.FromDateTime(DateTime.UtcNow).DayNumber)), parts[0]);
        Assert.Equal(32, Convert.FromBase64String(parts[1]).Length);
        Assert.Equal(token, await provider.GetApiKeyAsync());
    }
}
