using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ManicTimeServer.Tests;

public class LicenseTests
{
    private static readonly JObject AdminSettings = JObject.Parse("""{"admin":{"username":"Admin","password":"pw1"},"licenseReferenceDate":"2026-08-01"}""");

    [Fact]
    public async Task License_ViewCheckSave_BehindTheCheck()
    {
        var dir = ServerProcess.Prepare((JObject)AdminSettings.DeepClone());
        await ProgramContainer.CreateIn(dir).AddUserAsync("Bob", "bobpw", "bobtoken");
        using var server = ServerProcess.StartIn(dir);
        using var admin = await server.SignInAsync("admin", "pw1");
        using var bob = await server.SignInAsync("bob", "bobpw");

        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync("/ui-api/license")).StatusCode);
        foreach (var key in new[] { "ABCDE-FGHIJ-KLMNO", "", "0011!" })
        {
            Assert.Equal("""{"errorMessage":"Invalid"}""", await admin.GetStringAsync("/ui-api/license/check?licenseName=Acme&licenseKey=" + key));
        }

        var refused = await admin.PostAsync("/ui-api/license", Json("""{"licenseType":"license","licenseName":"Acme","licenseKey":"ABCDE-FGHIJ-KLMNO"}"""));
        Assert.False(refused.IsSuccessStatusCode);
        Assert.False(File.Exists(Path.Combine(dir, "Data", "ServerSettings.json")));
        (await admin.PostAsync("/ui-api/license", Json("""{"licenseType":"unknown"}"""))).EnsureSuccessStatusCode();
        Assert.False(File.Exists(Path.Combine(dir, "Data", "ServerSettings.json")));

        (await admin.PostAsync("/ui-api/license", Json("""{"licenseType":"trial"}"""))).EnsureSuccessStatusCode();
        Assert.Equal("""{"licenseType":"trial","quantity":10}""", await admin.GetStringAsync("/ui-api/license"));
        Assert.Contains("trial", File.ReadAllText(Path.Combine(dir, "Data", "ServerSettings.json")));

        Assert.Equal(HttpStatusCode.NoContent, (await bob.GetAsync("/ui-api/license")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync("/ui-api/license", Json("""{"licenseType":"trial"}"""))).StatusCode);
    }

    [Fact]
    public async Task LicenseSnapshot_FollowsWhatWasSaved()
    {
        var services = ProgramContainer.Create(new JObject(), out _);
        var reader = services.Get<LicenseSnapshotReader>();
        Assert.Null(reader.ReadLicenseSnapshot());

        await services.Get<LicenseSaver>().SaveLicenseAsync(EntityLocator.Empty);
        Assert.Equal(10, reader.ReadLicenseSnapshot().Options.Limit);
        await Assert.ThrowsAsync<InvalidOperationException>(() => services.Get<LicenseSaver>().SaveLicenseAsync(EntityLocator.Create("Acme", "ABCDE-FGHIJ")));
        Assert.Equal(EntityLocatorKind.All, reader.ReadLicenseSnapshot().Locator.Kind);
    }

    [Fact]
    public void MissingParametersDocument_RefusesEveryKeyWithAMessage()
    {
        var provider = ProgramContainer.Create(new JObject(), out _).Get<FileLicenseProvider>();

        Assert.Null(provider.ActivateLicenseKey("ManicTimeServer.LicenseParameters.xml", "ABCDE-FGHIJ-KLMNO"));
        Assert.Contains("was not found", provider.ParseLicense("ABCDE-FGHIJ-KLMNO"));
    }

    [Fact]
    public void EntityLocator_JoinParseRoundTrip()
    {
        Assert.Equal(EntityLocator.Empty, EntityLocator.Parse(EntityLocator.Empty.Join()));
        var pair = EntityLocator.Create(" Acme Inc ", "ABCDE-FGHIJ");
        Assert.Equal(pair, EntityLocator.Parse(pair.Join()));
        Assert.Equal("Acme Inc", EntityLocator.Parse(pair.Join())!.First);
        Assert.Equal("", EntityLocator.Create("Acme", null).Join());
        Assert.Null(EntityLocator.Parse(" "));
    }

    [Fact]
    public void CryptoUtil_EncodingsChecksumAndBuckets()
    {
        var bytes = new byte[] { 0, 1, 127, 128, 255, 42, 7, 9, 200, 13 };
        Assert.Equal(bytes, CryptoUtil.FromBase32String(CryptoUtil.ToBase32String(bytes)));
        Assert.Equal("0001-7F80-FF2A-0709-C80D", CryptoUtil.ToDashedHex(bytes));
        Assert.Equal(bytes, CryptoUtil.FromHexString(CryptoUtil.ToDashedHex(bytes)));
        Assert.Throws<FormatException>(() => CryptoUtil.FromHexString("ABC"));
        Assert.Equal(CryptoUtil.ComputeChecksum([1, 2, 3]), CryptoUtil.ComputeChecksum([1, 2, 3]));
        Assert.NotEqual(CryptoUtil.ComputeChecksum([1, 2, 3]), CryptoUtil.ComputeChecksum([1, 2, 4]));
        Assert.InRange(int.Parse(CryptoUtil.HashToBucket("Acme")), 0, 999);
        Assert.Equal(new byte[] { 1, 15, 4 }, CharByteCodec.EncodeToBytes("1F4"));
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(2, true)]
    [InlineData(6, false)]
    [InlineData(6, true)]
    public void StreamDecryptor_DecryptsItsOwnFormat(byte code, bool compressed)
    {
        var plain = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("tag combinations ", 20)));
        var algorithm = StreamDecryptor.CreateAlgorithm(code);
        algorithm.GenerateKey();
        algorithm.GenerateIV();
        var payload = compressed ? Deflate(plain) : plain;
        payload = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV).TransformFinalBlock(payload, 0, payload.Length);

        using var decrypted = StreamDecryptor.DecryptStream(Build((byte)(2 | (compressed ? 1 : 0)), code, algorithm.Key, algorithm.IV, payload));
        Assert.Equal(plain, ((MemoryStream)decrypted).ToArray());
    }

    [Fact]
    public void StreamDecryptor_PlainDeflatedAndUnknownCode()
    {
        var plain = Encoding.UTF8.GetBytes("plain text");
        Assert.Equal(plain, ((MemoryStream)StreamDecryptor.DecryptStream(Build(1, 1, [1, 2, 3, 4, 5, 6, 7, 8], new byte[8], Deflate(plain)))).ToArray());
        Assert.Throws<NotSupportedException>(() => StreamDecryptor.DecryptStream(Build(2, 9, [1, 2, 3, 4, 5, 6, 7, 8], new byte[8], plain)));
    }

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    private static byte[] Deflate(byte[] data)
    {
        var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
        {
            deflate.Write(data);
        }

        return output.ToArray();
    }

    private static MemoryStream Build(byte flags, byte code, byte[] key, byte[] iv, byte[] payload)
    {
        var header = new MemoryStream();
        using (var writer = new BinaryWriter(header, Encoding.UTF8, true))
        {
            writer.Write("stream");
            writer.Write(flags);
            writer.Write(code);
            writer.Write((byte)0);
            writer.Write((byte)key.Length);
            writer.Write(new byte[key.Length]);
            writer.Write(key);
        }

        var headerBytes = header.ToArray().Select((a, i) => (byte)(a ^ iv[i % iv.Length])).ToArray();
        var result = new MemoryStream();
        using (var writer = new BinaryWriter(result, Encoding.UTF8, true))
        {
            writer.Write((ushort)headerBytes.Length);
            writer.Write(headerBytes);
            writer.Write((byte)iv.Length);
            writer.Write(iv);
            writer.Write(payload);
        }

        result.Position = 0;
        return result;
    }
}
