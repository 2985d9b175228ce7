/*
 * Supports a license scheme: it turns byte arrays into readable key text and back, stores RSA keys
 * as XML, signs and checks data, and protects content with a symmetric cipher whose key and IV are
 * wrapped with RSA. Text keys come in two forms, a custom base32 and a separated hex form, and
 * EncodeBytes and DecodeBytes choose between them. PackSymmetricKey and UnpackSymmetricKey move
 * the key and IV between two parties. The symmetric algorithm needs that key and IV set before
 * EncryptDictionary, DecryptDictionary, EncryptString or DecryptString can work on shared data.
 * Two static flags are shared by all callers: one decides whether DeleteFileSafely rethrows or
 * only traces, and the other decides whether CreateRsaProvider tries the default provider first.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

internal static class CryptoUtil
{
	#region License verification

	/// <summary>
	/// When true, DeleteFileSafely traces failures instead of rethrowing them; LogFileErrors
	/// exposes it.
	/// </summary>
	private static bool sm_bDebug = true;
	/// <summary>
	/// When true, CreateRsaProvider goes straight to the machine key store without trying the
	/// default provider.
	/// </summary>
	private static bool sm_bForceSoftwareKey = false;

	private const string s_sChars = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

	public static bool LogFileErrors
	{
		get => sm_bDebug;
		set => sm_bDebug = value;
	}

	public static bool SkipDefaultRsaProvider
	{
		get => sm_bForceSoftwareKey;
		set => sm_bForceSoftwareKey = value;
	}

	/// <summary>
	/// Hashes the string with ComputeStringHash, or uses 0 for null. Taking the remainder first
	/// keeps its size below the divisor, so Math.Abs then gives a bucket from 0 to divisor minus 1.
	/// </summary>
	public static string HashToBucket(string str)
	{
		int hash = str == null ? 0 : ComputeStringHash(str);
		hash = Math.Abs(hash % BinaryArrayLoader.GetInt(25));
		return hash.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Copies every character of str that does not appear in mask, so StripCharacters("AB-CD", "-")
	/// returns "ABCD"; a null str returns null.
	/// </summary>
	public static string StripCharacters(string str, string mask)
	{
		if (str == null)
			return null;

		StringBuilder res = new();

		for (int i = 0; i < str.Length; i++)
		{
			char ch2 = str[i];

			if (mask.IndexOf(ch2) >= 0)
				continue;

			res.Append(ch2);
		}

		return res.ToString();
	}

	/// <summary>
	/// Removes the characters of a resource mask from the element text before base64 decoding, so
	/// the decoder never sees them.
	/// </summary>
	public static byte[] ReadBase64Element(XmlReader reader)
	{
		string text = reader.ReadElementString();
		return Convert.FromBase64String(StripCharacters(text, ResourceStrings.GetString(22319)));
	}

	public static byte[] ReadNamedBase64Element(XmlReader reader, string name)
	{
		string text = reader.ReadElementString(name);
		return Convert.FromBase64String(StripCharacters(text, ResourceStrings.GetString(22308)));
	}

	public static void WriteBase64Element(XmlWriter writer, string name, byte[] data)
	{
		writer.WriteElementString(name, Convert.ToBase64String(data));
	}

	/// <summary>
	/// Always writes the modulus and exponent; the six private CRT fields are written only when
	/// includePrivateParameters is true, which matches what ExportParameters returned.
	/// </summary>
	public static void WriteRsaKey(RSACryptoServiceProvider r, XmlWriter writer, string elementName, bool includePrivateParameters)
	{
		RSAParameters parameters = r.ExportParameters(includePrivateParameters);

		writer.WriteStartElement(elementName);
		WriteBase64Element(writer, ResourceStrings.GetString(22298), parameters.Modulus);
		WriteBase64Element(writer, ResourceStrings.GetString(22305), parameters.Exponent);

		if (includePrivateParameters)
		{
			WriteBase64Element(writer, ResourceStrings.GetString(22290), parameters.P);
			WriteBase64Element(writer, ResourceStrings.GetString(22277), parameters.Q);
			WriteBase64Element(writer, ResourceStrings.GetString(22274), parameters.DP);
			WriteBase64Element(writer, ResourceStrings.GetString(22279), parameters.DQ);
			WriteBase64Element(writer, ResourceStrings.GetString(22284), parameters.InverseQ);
			WriteBase64Element(writer, ResourceStrings.GetString(22525), parameters.D);
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// Reads child elements in any order until the closing tag and throws InvalidOperationException
	/// on an unknown name. A field with no element stays null in the RSAParameters passed to
	/// ImportParameters.
	/// </summary>
	public static void ReadRsaKey(RSACryptoServiceProvider r, XmlReader reader, string elementName)
	{
		RSAParameters parameters = default;

		reader.ReadStartElement(elementName);

		while (reader.IsStartElement())
		{
			string name = reader.Name;

			if (name == ResourceStrings.GetString(22527))
				parameters.Modulus = ReadBase64Element(reader);
			else if (name == ResourceStrings.GetString(22519))
				parameters.Exponent = ReadBase64Element(reader);
			else if (name == ResourceStrings.GetString(22290))
				parameters.P = ReadBase64Element(reader);
			else if (name == ResourceStrings.GetString(22277))
				parameters.Q = ReadBase64Element(reader);
			else if (name == ResourceStrings.GetString(22497))
				parameters.DP = ReadBase64Element(reader);
			else if (name == ResourceStrings.GetString(22492))
				parameters.DQ = ReadBase64Element(reader);
			else if (name == ResourceStrings.GetString(22504))
				parameters.InverseQ = ReadBase64Element(reader);
			else if (name == ResourceStrings.GetString(22525))
				parameters.D = ReadBase64Element(reader);
			else
				throw new InvalidOperationException(string.Format(ResourceStrings.GetString(22495), reader.Name));
		}

		reader.ReadEndElement();
		r.ImportParameters(parameters);
	}

	/// <summary>
	/// Inserts the separator before each even index after 0, so bytes come out in pairs, e.g. four
	/// bytes give two groups.
	/// </summary>
	public static string ToDashedHex(byte[] buffer)
	{
		StringBuilder sb = new();

		for (int i = 0; i < buffer.Length; i++)
		{
			if ((i > 0) && (i % 2 == 0))
				sb.Append(ResourceStrings.GetString(22467));

			sb.Append(buffer[i].ToString(ResourceStrings.GetString(22461), CultureInfo.InvariantCulture));
		}

		return sb.ToString();
	}

	/// <summary>
	/// Removes separator characters and then parses two hex digits per byte, e.g. "0A1B" gives
	/// {0x0A, 0x1B}; null input or an odd digit count throws FormatException.
	/// </summary>
	public static byte[] FromHexString(string hex)
	{
		string digits = StripCharacters(hex, ResourceStrings.GetString(22456));

		if ((digits == null) || (digits.Length % 2 != 0))
			throw new FormatException(ResourceStrings.GetString(22454));

		byte[] buffer = new byte[Identity(digits.Length / 2)];

		for (int pos = 0, i = 0; pos < digits.Length; i++)
		{
			string pair = digits.Substring(pos, 2);
			buffer[i] = byte.Parse(pair, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			pos += 2;
		}

		return buffer;
	}

	/// <summary>
	/// shift is one past the top bit of the next 5-bit group within buffer[pos], so groups are
	/// taken from the low bits upward. When shift is above 8, the group spans two bytes.
	/// </summary>
	public static string ToBase32String(byte[] buffer)
	{
		StringBuilder sb = new();

		int shift = 5;
		int pos = 0;

		while (pos < buffer.Length)
		{
			byte val;

			// Example with the single byte 0xFF: shift 5 takes bits 0–4, value 31, 'Z'. Then shift
			// 10 takes the top 3 bits, value 7, '9', and there is no next byte to add, giving
			// "Z9".
			if (shift > 8)
			{
				val = (byte)(buffer[pos] >> (shift - 5));
				pos++;

				if (pos != buffer.Length)
					val = (byte)((byte)(buffer[pos] << (16 - shift)) >> 3 | val);

				shift -= 3;
			}
			else if (shift == 8)
			{
				val = (byte)(buffer[pos] >> 3);
				pos++;
				shift -= 3;
			}
			else
			{
				val = (byte)((byte)(buffer[pos] << (8 - shift)) >> 3);
				shift += 5;
			}

			sb.Append(s_sChars[val]);

			// A dash is appended whenever the next position would be a multiple of 5, so output
			// forms groups of four symbols; a trailing dash is removed after the loop.
			int length = sb.Length + 1;

			if ((length > 0) && (length % 5 == 0))
				sb.Append('-');
		}

		if ((sb.Length > 0) && (sb[sb.Length - 1] == '-'))
			sb.Remove(sb.Length - 1, 1);

		return sb.ToString();
	}

	/// <summary>
	/// valLen is the whole bytes that fit in 5 bits per symbol, e.g. 2 symbols give 10 bits and 1
	/// byte.
	/// </summary>
	public static byte[] FromBase32String(string b32)
	{
		b32 = StripCharacters(b32, ResourceStrings.GetString(22138));
		b32 = b32.ToUpper();

		int valLen = b32.Length * 5 / 8;
		byte[] buffer = new byte[valLen];

		// With "Z9", the two symbols give 31 | 7 << 5 = 255, which reverses the 0xFF example in
		// ToBase32String.
		if (b32.Length < 3)
		{
			buffer[0] = (byte)(s_sChars.IndexOf(b32[0]) | (s_sChars.IndexOf(b32[1]) << 5));
			return buffer;
		}

		// bitBuffer starts with the first two symbols, 10 bits. Each output byte takes its low 8
		// bits, then 5-bit symbols are added above the remaining bits until at least 8 are held or
		// input runs out.
		int bitBuffer = s_sChars.IndexOf(b32[0]) | (s_sChars.IndexOf(b32[1]) << 5);
		int bitsInBuffer = 10;
		int pos = 2;

		for (int i = 0; i < buffer.Length; i++)
		{
			buffer[i] = (byte)bitBuffer;
			bitBuffer >>= 8;
			bitsInBuffer -= 8;

			while ((bitsInBuffer < 8) && (pos < b32.Length))
			{
				bitBuffer |= s_sChars.IndexOf(b32[pos]) << bitsInBuffer;
				pos++;
				bitsInBuffer += 5;
			}
		}

		return buffer;
	}

	/// <summary>
	/// Any format other than Base32 uses the separated hex form; DecodeBytes mirrors this choice.
	/// </summary>
	public static string EncodeBytes(byte[] val, EncodingFormat format)
	{
		if (format == EncodingFormat.Base32)
			return ToBase32String(val);

		return ToDashedHex(val);
	}

	public static byte[] DecodeBytes(string s, EncodingFormat format)
	{
		if (format == EncodingFormat.Base32)
			return FromBase32String(s);

		return FromHexString(s);
	}

	/// <summary>
	/// Unless SkipDefaultRsaProvider is set, it tries the default provider first and ignores any
	/// exception. If that gives no provider, it uses the machine key store, which is only possible
	/// on Windows.
	/// </summary>
	public static RSACryptoServiceProvider CreateRsaProvider()
	{
		RSACryptoServiceProvider result = null;

		if (sm_bForceSoftwareKey == false)
		{
			try
			{
				result = new RSACryptoServiceProvider(BinaryArrayLoader.GetInt(34));
			}
			catch
			{

			}
		}

		if (result == null)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == false)
				throw new InvalidOperationException("Signing and persisting key into CSP supported on Windows only.");

			CspParameters param = new();
			param.Flags = CspProviderFlags.UseMachineKeyStore;
			result = new RSACryptoServiceProvider(BinaryArrayLoader.GetInt(34), param);
		}

		return result;
	}

	/// <summary>
	/// Both SignData and VerifySignature hash the whole buffer with SHA-1, so a signature made here
	/// checks out only against the same bytes.
	/// </summary>
	public static byte[] SignData(RSACryptoServiceProvider r, byte[] buffer)
	{
		SHA1 hasher = SHA1.Create();

		byte[] hash = hasher.ComputeHash(buffer);

		return r.SignHash(hash, null);
	}

	public static bool VerifySignature(RSACryptoServiceProvider r, byte[] buffer, byte[] sign)
	{
		SHA1 hasher = SHA1.Create();

		byte[] hash = hasher.ComputeHash(buffer);

		return r.VerifyHash(hash, null, sign);
	}

	/// <summary>
	/// Output layout: a 4-byte length, the RSA-encrypted key, another 4-byte length, then the
	/// encrypted IV, all in base64. The lengths use BitConverter, so they are in the machine's byte
	/// order. false selects PKCS#1 v1.5 padding.
	/// </summary>
	public static string PackSymmetricKey(RSACryptoServiceProvider r, SymmetricAlgorithm sa)
	{
		MemoryStream stream = new();

		byte[] wSymmetricKey = r.Encrypt(sa.Key, false);
		byte[] wSymmetricIV = r.Encrypt(sa.IV, false);

		stream.Write(BitConverter.GetBytes(wSymmetricKey.Length), 0, 4);
		stream.Write(wSymmetricKey, 0, wSymmetricKey.Length);
		stream.Write(BitConverter.GetBytes(wSymmetricIV.Length), 0, 4);
		stream.Write(wSymmetricIV, 0, wSymmetricIV.Length);
		stream.Flush();

		return Convert.ToBase64String(stream.ToArray());
	}

	/// <summary>
	/// Reads the PackSymmetricKey layout in the same order; r must hold the private key that
	/// matches the public key used to pack.
	/// </summary>
	public static void UnpackSymmetricKey(RSACryptoServiceProvider r, SymmetricAlgorithm sa, string packed)
	{
		byte[] wBuffer, wSymmetricKey, wSymmetricIV;
		int wLength;

		MemoryStream stream = new(Convert.FromBase64String(packed));

		wBuffer = new byte[4];
		stream.Read(wBuffer, 0, 4);
		wLength = BitConverter.ToInt32(wBuffer, 0);
		wSymmetricKey = new byte[wLength];
		stream.Read(wSymmetricKey, 0, wLength);

		stream.Read(wBuffer, 0, 4);
		wLength = BitConverter.ToInt32(wBuffer, 0);
		wSymmetricIV = new byte[wLength];
		stream.Read(wSymmetricIV, 0, wSymmetricIV.Length);

		sa.Key = r.Decrypt(wSymmetricKey, false);
		sa.IV = r.Decrypt(wSymmetricIV, false);
	}

	/// <summary>
	/// Writes a Content element with one child per entry, using the key as the element name, so
	/// keys must be valid XML names.
	/// </summary>
	public static byte[] EncryptDictionary(SymmetricAlgorithm sa, Hashtable table)
	{
		MemoryStream stream = new();

		XmlTextWriter writer = new(new CryptoStream(stream, sa.CreateEncryptor(), CryptoStreamMode.Write), Encoding.UTF8);

		writer.WriteStartElement("Content");

		foreach (DictionaryEntry wEntry in table)
			writer.WriteElementString(wEntry.Key.ToString(), wEntry.Value.ToString());

		writer.WriteEndElement();
		writer.Flush();
		// Closing the writer closes the CryptoStream, which writes the final padded block. This
		// must happen before ToArray, which still works on a closed MemoryStream.
		writer.Close();

		return stream.ToArray();
	}

	/// <summary>
	/// Reverses EncryptDictionary; if an element name repeats, the later value replaces the earlier
	/// one in the table.
	/// </summary>
	public static Hashtable DecryptDictionary(SymmetricAlgorithm sa, byte[] tableBuffer)
	{
		Hashtable table = new();

		using (MemoryStream stream = new(tableBuffer))
		using (CryptoStream crypto = new(stream, sa.CreateDecryptor(), CryptoStreamMode.Read))
		using (XmlTextReader reader = new(crypto, XmlNodeType.Element, null))
		{
			reader.ReadStartElement("Content");

			while (reader.IsStartElement())
				table[reader.Name] = reader.ReadElementString();

			reader.ReadEndElement();
		}

		return table;
	}

	public static byte[] EncryptString(SymmetricAlgorithm sa, string s)
	{
		byte[] buffer = Encoding.UTF8.GetBytes(s);

		return sa.CreateEncryptor().TransformFinalBlock(buffer, 0, buffer.Length);
	}

	public static string DecryptString(SymmetricAlgorithm sa, byte[] buffer)
	{
		byte[] res = sa.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length);

		return Encoding.UTF8.GetString(res);
	}

	/// <summary>
	/// Tries "&lt;name&gt;.dll.licenses" and then "&lt;name&gt;.licenses". It returns the value of
	/// the first table entry whose trimmed key starts with the type's full name, or null.
	/// </summary>
	[Obsolete("BinaryFormatter is obsolete on .net 5")]
	internal static string LoadEmbeddedResource(Assembly ass, Type type)
	{
		string result = null;

		string assName = ass.GetName().Name;
		string resName = assName + ".dll.licenses";
		Stream stream3 = ass.GetManifestResourceStream(resName);

		if (stream3 == null)
		{
			resName = assName + ".licenses";
			stream3 = ass.GetManifestResourceStream(resName);
		}

		if (stream3 != null)
		{
			BinaryFormatter formatter = new();

			if (formatter.Deserialize(stream3) is object[] objArray1 && objArray1[1] is Hashtable hashtable)
			{
				foreach (DictionaryEntry entry in hashtable)
				{
					if (entry.Key is string str && str.Trim().IndexOf(type.FullName) == 0)
					{
						result = entry.Value as string;

						break;
					}
				}
			}

			stream3.Close();
		}

		return result;
	}

	/// <summary>
	/// When LogFileErrors is false, a failure is rethrown; otherwise it is only passed to
	/// WriteTrace.
	/// </summary>
	internal static void DeleteFileSafely(string s)
	{
		try
		{
			if (File.Exists(s))
				File.Delete(s);
		}
		catch (Exception e)
		{
			if (sm_bDebug == false)
				throw;

			string message = string.Format(LicenseMessages.PlaceholderMessage, e.Message, s);
			WriteTrace(LicenseMessages.InfoMessage, message);
		}
	}

	/// <summary>
	/// Writes only when the process is not user-interactive.
	/// </summary>
	internal static void WriteTrace(string category, string message)
	{
		if (!Environment.UserInteractive)
			Trace.WriteLine(category + ResourceStrings.GetString(22271) + message);
	}

	/// <summary>
	/// Prefers the design-time type resolution service from context. If that gives nothing, it uses
	/// the type's assembly location, or the application base directory when type is null.
	/// </summary>
	internal static string ResolveAssemblyDirectory(LicenseContext context, Type type)
	{
		string str = null;

		if (context != null)
		{
			if (type != null)
			{
				if (context.GetService(typeof(ITypeResolutionService)) is ITypeResolutionService service)
				{
					str = service.GetPathOfAssembly(type.Assembly.GetName());
					str = Path.GetDirectoryName(str);
				}
			}
		}

		if (str == null)
		{
			if (type == null)
				str = AppDomain.CurrentDomain.BaseDirectory;
			else
				str = Path.GetDirectoryName(type.Assembly.Location);
		}

		return str;
	}

	internal static int Identity(int length)
	{
		return length;
	}
	#endregion

	#region Helpers

	/// <summary>
	/// Two references to the same array, including two nulls, are equal. Otherwise a null or a
	/// length difference means not equal, and bytes are compared until the first mismatch.
	/// </summary>
	internal static bool ArraysEqual(byte[] a, byte[] b)
	{
		if (a == b)
			return true;

		if ((a == null) || (b == null))
			return false;

		if (a.Length != b.Length)
			return false;

		for (int i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
				return false;
		}

		return true;
	}

	/// <summary>
	/// Uses the same multiply-by-33-and-XOR step as ComputeStringHash but over bytes, then takes a
	/// remainder before narrowing to UInt16.
	/// </summary>
	internal static UInt16 ComputeChecksum(byte[] content)
	{
		int intCheckSum = BinaryArrayLoader.GetInt(35);

		foreach (int wChar in content)
			intCheckSum = ((intCheckSum << 5) + intCheckSum) ^ wChar;

		intCheckSum %= BinaryArrayLoader.GetInt(10);

		return (UInt16)intCheckSum;
	}

	private static int ComputeStringHash(string str)
	{
		int hash = BinaryArrayLoader.GetInt(35);

		foreach (int wChar in str)
			hash = ((hash << 5) + hash) ^ wChar;

		return hash;
	}
	#endregion
}
