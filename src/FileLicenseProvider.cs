/*
 * Stores, reads and deletes license keys as one-line text files in a directory resolved from a
 * LicenseContext, and turns keys into ProductLicense objects through ValidateLicenseKey. All
 * instances share one static SignedDocument. BeginSession loads it, ActivateLicenseKey and
 * ActivateLicenseFile load it before parsing, and LogError reads its Title. The Load methods parse
 * a key first and write it to disk only when parsing returns a license. DES with the static Key
 * and IV encrypts and decrypts data, while DecryptState derives a document's PublicKey and
 * PrivateKey from its decoded signature. File errors are rethrown unless CryptoUtil.LogFileErrors
 * is set, in which case they are traced and swallowed.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging;

internal partial class FileLicenseProvider : System.ComponentModel.LicenseProvider
{
	private readonly ILogger _logger;

	private const string Alphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
	
	/// <summary>
	/// Shared by all instances: EncryptData and DecryptToBytes use both Key and IV, while
	/// DecryptState uses only Key and builds its own IV.
	/// </summary>
	private static byte[] Key;
	private static byte[] IV;
	/// <summary>
	/// Each call to BeginSession or the CurrentState setter replaces this whole document, and
	/// LogError reads its Title when naming the product.
	/// </summary>
	private static SignedDocument _currentState;
	
	public static SignedDocument CurrentState
	{
		get => _currentState;
		set => _currentState = value;
	}

	public FileLicenseProvider(ILoggerFactory loggerFactory)
	{
		_logger = loggerFactory.CreateLogger(ResourceStrings.GetString(22835));
	}

	/// <summary>
	/// The document is fully loaded before it is published, so if Load throws, the previous state
	/// stays current.
	/// </summary>
	public static void BeginSession(string documentPath)
	{
		SignedDocument document = new SignedDocument();
		document.Load(documentPath);
		_currentState = document;
	}

	/// <summary>
	/// A document without a Signature is rejected. Null data becomes the empty string, which
	/// encodes to zero bytes. The signature is decoded at the document's Level before
	/// ComposeLicenseKey assembles the key.
	/// </summary>
	public virtual string BuildLicenseKey(SignedDocument document, string data, int count)
	{
		if (document == null)
		{
			throw new ArgumentNullException(ResourceStrings.GetString(22786));
		}

		if (document.Signature == null)
		{
			throw new InvalidOperationException(ResourceStrings.GetString(23029));
		}

		if (data == null)
		{
			data = "";
		}

		byte[] signatureBytes = DecodeSignature(document.Signature, document.Level);
		byte[] dataBytes = Encoding.UTF8.GetBytes(data);
		return ComposeLicenseKey(document, signatureBytes, dataBytes, count);
	}

	/// <summary>
	/// Validates in Designtime mode with the flag set to true and returns the error text it
	/// collects, or null if ValidateLicenseKey sets none.
	/// </summary>
	public virtual string ParseLicense(string licenseKey)
	{
		string error = null;
		ValidateLicenseKey(licenseKey, LicenseUsageMode.Designtime, true, ref error);
		return error;
	}

	public virtual void SaveLicense(Type type, ProductLicense license)
	{
		if (license == null)
		{
			throw new ArgumentNullException(ResourceStrings.GetString(22985));
		}

		string licenseFilePath = GetTypeLicenseFileName(LicenseManager.CurrentContext, type);
		WriteLicenseFile(licenseFilePath, license.LicenseKey);
	}

	/// <summary>
	/// The key is parsed under the current context's usage mode and saved only when it parses, so
	/// an invalid key never overwrites an existing license file.
	/// </summary>
	public virtual ProductLicense LoadLicense(Type type, string licenseKey)
	{
		ProductLicense license = ParseLicenseKey(licenseKey);
		if (license != null)
		{
			SaveLicense(type, license);
		}

		return license;
	}

	public virtual void SaveLicenseToFile(string fileName, ProductLicense license)
	{
		if (license == null)
		{
			throw new ArgumentNullException(ResourceStrings.GetString(22977));
		}

		// A null type makes the directory depend only on the context, and fileName is joined to
		// it.
		string directory = GetContextLicenseKey(LicenseManager.CurrentContext, null);
		string licenseFilePath = Path.Combine(directory, fileName);
		WriteLicenseFile(licenseFilePath, license.LicenseKey);
	}

	public virtual ProductLicense LoadLicenseFromFile(string fileName, string licenseKey)
	{
		ProductLicense license = ParseLicenseKey(licenseKey);
		if (license != null)
		{
			SaveLicenseToFile(fileName, license);
		}

		return license;
	}

	public virtual void DeleteLicense(Type type)
	{
		string licenseFilePath = GetTypeLicenseFileName(LicenseManager.CurrentContext, type);
		CryptoUtil.DeleteFileSafely(licenseFilePath);
	}

	public virtual void DeleteLicenseFile(string fileName)
	{
		string directory = GetContextLicenseKey(LicenseManager.CurrentContext, null);
		string licenseFilePath = Path.Combine(directory, fileName);
		CryptoUtil.DeleteFileSafely(licenseFilePath);
	}

	public ProductLicense ParseLicenseKey(string licenseKey)
	{
		string error = null;
		return ValidateLicenseKey(licenseKey, LicenseManager.CurrentContext.UsageMode, false, ref error);
	}

	/// <summary>
	/// The session is loaded first so that validation runs against the new document.
	/// </summary>
	public ProductLicense ActivateLicenseKey(string documentPath, string licenseKey)
	{
		BeginSession(documentPath);
		return ParseLicenseKey(licenseKey);
	}

	public virtual ProductLicense GetLicense(string fileName)
	{
		string directory = GetContextLicenseKey(LicenseManager.CurrentContext, null);
		string licenseFilePath = Path.Combine(directory, fileName);
		string licenseKey = ReadLicenseFile(licenseFilePath);
		return ParseLicenseKey(licenseKey);
	}

	public ProductLicense ActivateLicenseFile(string documentPath, string fileName)
	{
		BeginSession(documentPath);
		return GetLicense(fileName);
	}

	/// <summary>
	/// Outside Designtime, the key saved in the context is tried first, and any exception there is
	/// swallowed so the code falls through to the per-type file. A missing file yields a null key.
	/// LicenseException is thrown only when allowExceptions is true and neither source produced a
	/// license.
	/// </summary>
	public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
	{
		ProductLicense license = null;

		// First we try to find the serialized license from context.
		if (context.UsageMode != LicenseUsageMode.Designtime)
		{
			try
			{
				// Detect license (if exist)
				string key = context.GetSavedLicenseKey(type, null);
				license = ValidateLicenseKey(key, context, type);
			}
			catch
			{
				// ignored
			}
		}

		if (license == null)
		{
			string key = ReadLicenseFile(GetTypeLicenseFileName(context, type));
			license = ValidateLicenseKey(key, context, type);
		}

		if ((license == null) && allowExceptions)
		{
			throw new LicenseException(type, instance, ResourceStrings.GetString(22969));
		}

		return license;
	}

	[Obsolete("LicenseUtilities.GetSavedLicenseKey is obsolete on .net 5",
		           false)]
	public virtual ProductLicense GetLicense(LicenseContext context, Assembly assembly, Type type)
	{
		// A null assembly returns null instead of throwing, and otherwise the key embedded in the
		// assembly for type is validated.
		if (assembly == null)
		{
			return null;
		}

		string key = CryptoUtil.LoadEmbeddedResource(assembly, type);
		return ValidateLicenseKey(key, context, type);
	}

	/// <summary>
	/// Encrypts the value with DES and encodes the result in the given format.
	/// </summary>
	protected internal virtual string EncryptData(byte[] value, EncodingFormat format)
	{
		byte[] encrypted = null;
		using (DES des = DES.Create())
		{
			des.Key = Key;
			des.IV = IV;

			// With the default CBC mode and PKCS7 padding, the output is always a whole number of
			// 8-byte blocks, so 5 input bytes give 8 and 8 input bytes give 16.
			encrypted = des.CreateEncryptor().TransformFinalBlock(value, 0, value.Length);
		}

		return CryptoUtil.EncodeBytes(encrypted, format);
	}

	/// <summary>
	/// Decodes the text in the given format and decrypts it with DES.
	/// </summary>
	protected internal virtual byte[] DecryptToBytes(string value, EncodingFormat format)
	{
		byte[] decoded = CryptoUtil.DecodeBytes(value, format);
		DES des = DES.Create();
		des.IV = IV;
		des.Key = Key;

		// TransformFinalBlock removes the padding, so the input must be EncryptData output
		// produced with the same Key, IV and format, otherwise decryption fails with a
		// CryptographicException.
		return des.CreateDecryptor().TransformFinalBlock(decoded, 0, decoded.Length);
	}

	/// <summary>
	/// A 7-byte array is copied into 8 bytes with a trailing zero, while any other length is
	/// returned as the same array unchanged.
	/// </summary>
	private static byte[] AdjustLicenceKeyLength(byte[] licenceKey)
	{
		if (licenceKey.Length == 7)
		{
			byte[] newLicenceKey = new byte[8];
			Array.Copy(licenceKey, 0, newLicenceKey, 0, licenceKey.Length);
			return newLicenceKey;
		}

		return licenceKey;
	}
	
	/// <summary>
	/// The decoded signature is widened from 7 to 8 bytes, and its first 7 bytes plus a zero form
	/// the IV. It is then encrypted with Key, and the first Level bytes of the ciphertext are
	/// padded the same way. Both arrays are signed to produce the keys. For example, an 8-byte
	/// signature encrypts to 16 bytes, and with Level 7 the first 7 of those become 8. The
	/// signature must have at least 7 bytes, and Level must not exceed the ciphertext length.
	/// </summary>
	internal static void DecryptState(SignedDocument document)
	{
		byte[] signatureBytes = AdjustLicenceKeyLength(DecodeSignature(document.Signature, document.Level));

		DES des = DES.Create();
		des.Key = Key;

		byte[] iv = new byte[8];
		Array.Copy(signatureBytes, 0, iv, 0, 7);
		des.IV = iv;

		byte[] encrypted = des.CreateEncryptor().TransformFinalBlock(signatureBytes, 0, signatureBytes.Length);

		byte[] levelBytes = new byte[document.Level];
		Array.Copy(encrypted, 0, levelBytes, 0, document.Level);
		levelBytes = AdjustLicenceKeyLength(levelBytes);

		document.PublicKey = CryptoUtil.SignData(document.SignatureProvider, signatureBytes);
		document.PrivateKey = CryptoUtil.SignData(document.SignatureProvider, levelBytes);
	}

	/// <summary>
	/// Read the license from a file
	/// </summary>
	protected virtual string ReadLicenseFile(string filePath)
	{
		string key = null;
		try
		{
			if (File.Exists(filePath))
			{
				Stream stream = null;
				TextReader textReader = null;
				try
				{
					stream = new FileStream(filePath,
											FileMode.Open,
											FileAccess.Read,
											FileShare.Read);
					textReader = new StreamReader(stream);
					// Only the first line is read, and closing the reader also closes the stream.
					key = textReader.ReadLine();
				}
				finally
				{
					if (textReader != null) textReader.Close();
				}
			}
		}

		catch (Exception exception)
		{
			// When logging is enabled, the error is traced and key is returned, which is null if
			// the failure happened before the read.
			if (CryptoUtil.LogFileErrors == false)
			{
				throw;
			}
			
			var message = string.Format(LicenseMessages.ReadErrorFormat, exception.Message, filePath);
			LogError(LicenseMessages.ReadErrorTitle, message);
		}

		return key;
	}

	/// <summary>
	/// Store the license as a file.
	/// </summary>
	protected virtual void WriteLicenseFile(string filePath, string licenceKey)
	{
		try
		{
			var dir = Path.GetDirectoryName(filePath);

			// Ensure directory exists
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			Stream stream = null;
			StreamWriter textWriter = null;
			try
			{
				// FileMode.Create truncates any existing file, and FileShare.None keeps other
				// readers out while the key is written.
				stream = new FileStream(filePath,
										FileMode.Create,
										FileAccess.Write,
										FileShare.None);
				textWriter = new StreamWriter(stream);
				textWriter.WriteLine(licenceKey);
			}
			finally
			{
				if (textWriter != null) textWriter.Close();
			}
		}

		catch (Exception exception)
		{
			if (CryptoUtil.LogFileErrors == false)
			{
				throw;
			}
			
			var message = string.Format(LicenseMessages.WriteErrorFormat, exception.Message, filePath);
			LogError(LicenseMessages.WriteErrorTitle, message);
		}
	}

	protected virtual string GetContextLicenseKey(LicenseContext context, Type type)
	{
		return CryptoUtil.ResolveAssemblyDirectory(context, type);
	}

	protected virtual string GetTypeLicenseFileName(LicenseContext context, Type type)
	{
		string directory = GetContextLicenseKey(context, type);
		// The type must not be null here because its FullName is used in the file name.
		return string.Format(ResourceStrings.GetString(22688), directory, type.FullName);
	}

	protected virtual void LogError(string titleFormat, string message)
	{
		// When no session document is loaded, the default product name is used in the trace title.
		string productName = _currentState != null ? _currentState.Title : LicenseMessages.DefaultProductName;
		CryptoUtil.WriteTrace(string.Format(titleFormat, productName), message);
	}
}
