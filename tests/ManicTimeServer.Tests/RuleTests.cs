using System.Xml.Linq;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Serialization.Json;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTimeServer.Tests;

public class RuleTests
{
    [Fact]
    public async Task Settings_DottedKeys_AndCommittedValuesOverrideTheFile()
    {
        var dir = ServerProcess.WriteSettings(JObject.Parse("""{"admin":{"username":"boss"},"screenshots":{"keepDays":3}}"""));
        var settings = new GlobalAppSettings(Path.Combine(dir, "settings.json"));
        IGlobalAppSettingsSnapshot? notified = null;
        using var subscription = settings.Subscribe(a => notified = a);

        Assert.Equal("boss", settings.GetSnapshot().Get<string>("admin.username"));
        Assert.Null(settings.GetSnapshot().Get<string?>("admin.password"));
        Assert.Equal(Path.Combine(dir, "Data"), settings.GetSnapshot().DataDir());

        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("screenshots.keepDays", 30);
            await updater.CommitAsync();
        }

        Assert.Equal(30, notified!.Get<int>("screenshots.keepDays"));
        Assert.True(File.Exists(Path.Combine(dir, "Data", "ServerSettings.json")));
        var reloaded = new GlobalAppSettings(Path.Combine(dir, "settings.json")).GetSnapshot();
        Assert.Equal(30, reloaded.Get<int>("screenshots.keepDays"));
        Assert.Equal("boss", reloaded.Get<string>("admin.username"));
    }

    [Fact]
    public void SamplingProcessor_KeepsExcludedCategoriesAndSeverities()
    {
        var next = new RecordingProcessor();
        var processor = new ExtendedSamplingTelemetryProcessor(next, ["Oblatix"], SeverityLevel.Error);

        var error = new TraceTelemetry("e", SeverityLevel.Error);
        var info = new TraceTelemetry("i", SeverityLevel.Information);
        var category = new TraceTelemetry("c", SeverityLevel.Information);
        category.Properties["CategoryName"] = "oblatix.ManicTime.X";
        processor.Process(error);
        processor.Process(info);
        processor.Process(category);

        Assert.Equal(100, ((ISupportSampling)error).SamplingPercentage);
        Assert.Null(((ISupportSampling)info).SamplingPercentage);
        Assert.Equal(100, ((ISupportSampling)category).SamplingPercentage);
        Assert.Equal(3, next.Count);
    }

    [Fact]
    public void Ciphers_RoundTripAfterCryptoSetup()
    {
        CryptoSetup.LoadKey();
        CryptoSetup.LoadIv();

        var encrypted = TripleDesCipher.Encrypt("secret token");
        Assert.NotEqual("secret token", encrypted);
        Assert.Equal("secret token", TripleDesCipher.Decrypt(encrypted));

        var element = new XElement("key", new XAttribute("id", "1"), "value");
        Assert.Equal(element.ToString(), XmlCipher.DecryptXml(XmlCipher.EncryptXml(element)).ToString());
    }

    [Fact]
    public void JsonSerializer_RoundTripsGenericAndByType()
    {
        var value = new AppInsightsSamplingSettings { Percentage = 12.5, ExcludedTypes = ["Request"], ExcludedMinSeverityLevel = SeverityLevel.Warning };
        var json = JsonSerializer.Serialize(value);

        Assert.Contains("\"percentage\":12.5", json);
        Assert.Equal(json, JsonSerializer.Serialize(JsonSerializer.Deserialize<AppInsightsSamplingSettings>(json)!));
        Assert.Equal(json, JsonSerializer.Serialize(JsonSerializer.Deserialize(json, typeof(AppInsightsSamplingSettings))!));
    }

    private class RecordingProcessor : ITelemetryProcessor
    {
        public int Count { get; private set; }

        public void Process(ITelemetry item) => Count++;
    }
}
