using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Licence keys: base32 text of DES-encrypted [checksum][count][licence name], the DES key and IV taken from the
/// signature of the licence parameters document.
/// </summary>
internal partial class FileLicenseProvider
{
	private const int HeaderLength = 4;

	internal static byte[] DecodeSignature(string? signature, int level)
	{
		byte[] decoded = CryptoUtil.FromBase32String(signature ?? "");
		byte[] result = new byte[level];
		Array.Copy(decoded, result, Math.Min(level, decoded.Length));
		return result;
	}

	private static void SetKeys(byte[] signatureBytes)
	{
		Key = AdjustLicenceKeyLength(signatureBytes);
		IV = new byte[8];
		Array.Copy(signatureBytes, 0, IV, 0, Math.Min(7, signatureBytes.Length));
	}

	public virtual string ComposeLicenseKey(SignedDocument document, byte[] signatureBytes, byte[] dataBytes, int count)
	{
		SetKeys(signatureBytes);
		byte[] content = new byte[HeaderLength + dataBytes.Length];
		BitConverter.GetBytes((ushort)count).CopyTo(content, 2);
		dataBytes.CopyTo(content, HeaderLength);
		BitConverter.GetBytes(CryptoUtil.ComputeChecksum(content[2..])).CopyTo(content, 0);
		return EncryptData(content, EncodingFormat.Base32);
	}

	public virtual ProductLicense ValidateLicenseKey(string licenseKey, LicenseUsageMode usageMode, bool designTime, ref string? error)
	{
		SignedDocument document = _currentState;
		if (document?.Signature == null)
		{
			error = document?.LoadError ?? ResourceStrings.GetString(23029);
			return null;
		}

		if (string.IsNullOrWhiteSpace(licenseKey))
		{
			error = ResourceStrings.GetString(22969);
			return null;
		}

		byte[] content;
		try
		{
			SetKeys(DecodeSignature(document.Signature, document.Level));
			content = DecryptToBytes(licenseKey, EncodingFormat.Base32);
		}
		catch (Exception ex) when (ex is CryptographicException or ArgumentException or IndexOutOfRangeException)
		{
			error = ResourceStrings.GetString(23951);
			return null;
		}

		if (content.Length < HeaderLength || BitConverter.ToUInt16(content, 0) != CryptoUtil.ComputeChecksum(content[2..]))
		{
			error = ResourceStrings.GetString(23951);
			return null;
		}

		error = null;
		return new ProductLicense(licenseKey, BitConverter.ToUInt16(content, 2), Encoding.UTF8.GetString(content, HeaderLength, content.Length - HeaderLength));
	}

	public virtual ProductLicense ValidateLicenseKey(string key, LicenseContext context, Type type)
	{
		string? error = null;
		return ValidateLicenseKey(key, context.UsageMode, false, ref error);
	}
}
