namespace Oblatix.ManicTime.Server
{
	public interface IStringCipher
	{
		string Encrypt(string value);

		string Decrypt(string value);

		string? DecryptOrNull(string? value);
	}
}
