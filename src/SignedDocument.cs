using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// The licence parameters document: title, level, signature and RSA public key, read from a file beside the program.
/// The project ships no such document; without it every key is refused.
/// </summary>
internal class SignedDocument
{
	public string Title { get; private set; } = LicenseMessages.DefaultProductName;

	public int Level { get; private set; }

	public string? Signature { get; private set; }

	public RSACryptoServiceProvider SignatureProvider { get; } = new();

	public byte[]? PublicKey { get; set; }

	public byte[]? PrivateKey { get; set; }

	public string? LoadError { get; private set; }

	public void Load(string documentPath)
	{
		var path = Path.Combine(AppContext.BaseDirectory, documentPath);
		if (!File.Exists(path))
		{
			LoadError = "The licence parameters document was not found: " + path;
			return;
		}

		using var reader = XmlReader.Create(path);
		reader.ReadStartElement("LicenseParameters");
		Title = reader.ReadElementString("Title");
		Level = int.Parse(reader.ReadElementString("Level"), System.Globalization.CultureInfo.InvariantCulture);
		Signature = reader.ReadElementString("Signature");
		CryptoUtil.ReadRsaKey(SignatureProvider, reader, "RSAKeyValue");
		reader.ReadEndElement();
	}
}
