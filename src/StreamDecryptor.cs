/*
 * Reads a framed payload from a stream and returns its contents in a new MemoryStream rewound to
 * position zero. The frame starts with a length-prefixed header and then an IV, which is XORed
 * over the header to unmask it. The unmasked header supplies the flags, an algorithm code and the
 * key. Depending on the flags, the remaining bytes are decrypted, decompressed, both, or copied
 * unchanged.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

internal class StreamDecryptor
{
	static StreamDecryptor()
	{
	}

	public static Stream DecryptStream(Stream input)
	{
		BinaryReader binaryReader = new BinaryReader(input);
		int headerLength = binaryReader.ReadUInt16();
		byte[] header = new byte[headerLength];
		binaryReader.Read(header, 0, headerLength);
		int ivLength = binaryReader.ReadByte();
		byte[] iv = new byte[ivLength];
		binaryReader.Read(iv, 0, ivLength);
		for (int i = 0; i < headerLength; i++)
		{
			// The IV repeats cyclically, so with a 16-byte IV, header byte 17 is XORed with iv[1].
			header[i] = (byte)(header[i] ^ iv[i % ivLength]);
		}
		byte flags = 0;
		SymmetricAlgorithm algorithm = null;
		using (BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false)))
		{
			// The leading length-prefixed string is read only to move past it.
			headerReader.ReadString();
			flags = headerReader.ReadByte();
			byte algorithmCode = headerReader.ReadByte();
			byte keyOffset = headerReader.ReadByte();
			int keySize = headerReader.ReadByte();
			byte[] key = new byte[keySize];
			headerReader.Read(key, 0, keySize);
			if (keyOffset < 64)
			{
				headerReader.Read(key, 0, keySize);
			}
			else
			{
				byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
				if (publicKey == null)
				{
					throw new InvalidOperationException();
				}
				// Offsets of 64 or more take the key from the executing assembly's public key,
				// starting 12 bytes past the offset. An assembly without a public key throws.
				Buffer.BlockCopy(publicKey, keyOffset + 12, key, 0, keySize);
			}
			algorithm = CreateAlgorithm(algorithmCode);
			algorithm.IV = iv;
			algorithm.Key = key;
		}
		MemoryStream result = new MemoryStream();
		// Bit 2 means encrypted, and bit 1 then also asks for decompression of the decrypted
		// bytes. Without bit 2, only a flags value of exactly 1 decompresses.
		if ((flags & 2) != 0)
		{
			using (CryptoStream cryptoStream = new CryptoStream(binaryReader.BaseStream, algorithm.CreateDecryptor(), CryptoStreamMode.Read))
			{
				CopyStream(cryptoStream, result);
			}
			if ((flags & 1) != 0)
			{
				// Rewinds the stream, because copying leaves its position at the end.
				result.Position = 0L;
				MemoryStream decompressed = new MemoryStream();
				StreamHelper.Decompress(result, decompressed);
				result = decompressed;
			}
		}
		else if (flags == 1)
		{
			StreamHelper.Decompress(binaryReader.BaseStream, result);
		}
		else
		{
			CopyStream(binaryReader.BaseStream, result);
		}
		result.Position = 0L;
		return result;
	}

	public static SymmetricAlgorithm CreateAlgorithm(byte code)
	{
		// Any code outside 1 to 6 throws.
		return code switch
		{
			1 => DES.Create(), 
			2 => Aes.Create(), 
			3 => TripleDES.Create(), 
			4 => Rijndael.Create(), 
			5 => RC2.Create(), 
			6 => new CustomSymmetricAlgorithm(), 
			_ => throw new NotSupportedException($"Not supported encryption code {code}"), 
		};
	}

	public static void CopyStream(Stream source, Stream destination)
	{
		byte[] buffer = new byte[4096];
		while (true)
		{
			int read = source.Read(buffer, 0, buffer.Length);
			// A zero-byte read marks the end of the source.
			if (read <= 0)
			{
				break;
			}
			destination.Write(buffer, 0, read);
		}
	}
}
