using System.ComponentModel.DataAnnotations;
using System.Net;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.ClientSettings.Dto;

namespace ManicTimeServer.Tests;

public class SetupTests
{
    [Fact]
    public async Task Setup_DeploymentCheckUserAndTrackerSettingsFile()
    {
        var dir = ServerProcess.Prepare(JObject.Parse("""{"admin":{"username":"Admin","password":"pw1"},"deployment":{"server":{"url":"https://mt.example.com","password":"p"}}}"""));
        var services = ProgramContainer.CreateIn(dir);
        await services.AddUserAsync("Bob", "bobpw", "bobtoken");
        await services.AddUserAsync("Lou", "loupw", "loutoken", lockSecret: "x");
        using (var server = ServerProcess.StartIn(dir))
        {
            using var admin = await server.SignInAsync("admin", "pw1");
            using var bob = await server.SignInAsync("bob", "bobpw");

            Assert.Equal("""{"server":{"url":"https://mt.example.com","password":"p"}}""", await admin.GetStringAsync("/ui-api/setup"));
            Assert.Equal(HttpStatusCode.Forbidden, (await bob.GetAsync("/ui-api/setup")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await bob.GetAsync("/ui-api/setup/checkUser?clientUsername=bob")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync("/ui-api/setup", null)).StatusCode);
            foreach (var (name, status) in new[] { ("bob", "0"), ("LOU", "2"), ("nobody", "1"), ("", "1") })
            {
                Assert.Equal(status, await admin.GetStringAsync("/ui-api/setup/checkUser?clientUsername=" + name));
            }

            var file = await admin.PostAsync("/ui-api/setup", null);
            Assert.Equal("attachment; filename=ManicTimeTrackerSettings.json", file.Content.Headers.ContentDisposition!.ToString());
            var json = JObject.Parse(await file.Content.ReadAsStringAsync());
            Assert.Equal("https://mt.example.com", (string?)json["server"]!["url"]);
            Assert.Equal("forbid", (string?)json["_override"]);
        }

        var settings = JObject.Parse(File.ReadAllText(Path.Combine(dir, "settings.json")));
        settings["authenticationType"] = "Windows";
        settings.Remove("deployment");
        File.WriteAllText(Path.Combine(dir, "settings.json"), settings.ToString());
        using (var server = ServerProcess.StartIn(dir))
        {
            using var admin = await server.SignInAsync("admin", "pw1");
            Assert.Equal("1", await admin.GetStringAsync("/ui-api/setup/checkUser?clientUsername=bob"));
            Assert.Equal("1", await admin.GetStringAsync("/ui-api/setup/checkUser?clientUsername=DOMAIN%5Cbob&clientPassword=x&updateClientPassword=true"));
            var json = JObject.Parse(await (await admin.PostAsync("/ui-api/setup", null)).Content.ReadAsStringAsync());
            Assert.Equal(server.Url, (string?)json["server"]!["url"]);
        }
    }

    [Fact]
    public void ThrowOnlyErrors_BothWays()
    {
        var noUrl = new DeploymentFileDto { Server = new ClientSettingsServerDto { Password = "p" } };
        Assert.Throws<ValidationException>(() => noUrl.ThrowOnlyErrors(true));
        noUrl.ThrowOnlyErrors(false);
        ((DeploymentFileDto?)null).ThrowOnlyErrors(true);
        new DeploymentFileDto { Server = new ClientSettingsServerDto { Url = "https://mt.example.com" } }.ThrowOnlyErrors(true);
        Assert.Throws<ValidationException>(() => new DeploymentFileDto { Server = new ClientSettingsServerDto { Url = "mt.example" } }.ThrowOnlyErrors(false));
    }
}
