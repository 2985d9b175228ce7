using System.Security.Cryptography;

/// <summary>
/// The custom stream cipher of encrypted streams (algorithm code 6): each byte XOR-ed with the key and the IV.
/// </summary>
internal class CustomSymmetricAlgorithm : SymmetricAlgorithm
{
	public CustomSymmetricAlgorithm()
	{
		BlockSizeValue = 128;
		LegalBlockSizesValue = [new KeySizes(128, 128, 0)];
		KeySizeValue = 128;
		LegalKeySizesValue = [new KeySizes(8, 512, 8)];
	}

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[]? rgbIV) => new XorTransform(rgbKey, rgbIV ?? IV);

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[]? rgbIV) => new XorTransform(rgbKey, rgbIV ?? IV);

	public override void GenerateIV() => IVValue = RandomNumberGenerator.GetBytes(BlockSizeValue / 8);

	public override void GenerateKey() => KeyValue = RandomNumberGenerator.GetBytes(KeySizeValue / 8);

	private sealed class XorTransform : ICryptoTransform
	{
		private readonly byte[] _key;
		private readonly byte[] _iv;
		private long _position;

		public XorTransform(byte[] key, byte[] iv)
		{
			_key = key;
			_iv = iv;
		}

		public bool CanReuseTransform => false;

		public bool CanTransformMultipleBlocks => true;

		public int InputBlockSize => 1;

		public int OutputBlockSize => 1;

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			for (var i = 0; i < inputCount; i++, _position++)
			{
				outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ _key[_position % _key.Length] ^ _iv[_position % _iv.Length]);
			}

			return inputCount;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			var output = new byte[inputCount];
			TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
			return output;
		}

		public void Dispose()
		{
		}
	}
}
