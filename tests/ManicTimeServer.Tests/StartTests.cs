using Newtonsoft.Json.Linq;

namespace ManicTimeServer.Tests;

public class StartTests
{
    [Fact]
    public async Task Start_CreatesDataAndLogs_ListensAndStopsOnSigterm()
    {
        using var server = ServerProcess.Start(new JObject());

        Assert.Matches(@"ManicTime Server [\d.]+ started\.", server.Output);
        Assert.True(File.Exists(Path.Combine(server.Dir, "Data", "ManicTimeServer.db")));
        var response = await server.Client.GetAsync("/");
        Assert.Equal(404, (int)response.StatusCode);
        Assert.Contains("invalid_grant", await (await server.PostTokenAsync("chief", "s3cret")).Content.ReadAsStringAsync());

        Assert.Equal(0, server.Stop());
        Assert.Matches(@"ManicTime Server [\d.]+ stopped\.", server.Output);
        Assert.Contains("StorageConfigurationStartupService stopped", server.Log);
        Assert.Contains("Application stopped", server.Log);
    }

    [Fact]
    public void Json_ConsoleWriterLinesAreJsonObjects()
    {
        using var server = ServerProcess.Start(new JObject(), "--json");
        server.Stop();

        var line = server.Output.Split('\n').Single(a => a.Contains("stopped."));
        var entry = JObject.Parse(line);
        Assert.Equal("Info", (string?)entry["entryType"]);
        Assert.Matches(@"^ManicTime Server [\d.]+ stopped\.$", (string?)entry["entry"]);
    }

    [Fact]
    public void UnknownStorageProvider_StartFails()
    {
        using var server = ServerProcess.Start(new JObject { ["storage"] = new JObject { ["provider"] = "Oracle" } });
        Assert.Equal(1, server.Stop());
        Assert.Contains("Unknown storage provider: Oracle", server.Log);
    }

    [Fact]
    public void AppInsightsSampling_IsLoggedWhenPercentageIsSet()
    {
        using var server = ServerProcess.Start(JObject.Parse("""{"appInsights":{"sampling":{"percentage":25,"excludedCategories":["Oblatix"]}}}"""));
        server.Stop();
        Assert.Contains("""Sampling enabled: {"percentage":25.0,"excludedCategories":["Oblatix"]}""", server.Log);
    }
}
