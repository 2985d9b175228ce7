/*
 * Hashes a license key's UTF-8 bytes with MD5 and returns the digest as Base64 text.
 */
namespace Oblatix.ManicTime.Server.Licensing;

using System;
using System.Security.Cryptography;
using System.Text;

public static class LicenseKeyHashGenerator
{
    private static readonly HashAlgorithm HashAlgorithm = MD5.Create();

    public static string GenerateHash(string licenseKey)
    {
        var bytes = Encoding.UTF8.GetBytes(licenseKey);
        var hash = HashAlgorithm.ComputeHash(bytes);
        // A 16-byte MD5 digest always encodes to 24 Base64 characters, padding included.
        return Convert.ToBase64String(hash);
    }
}
