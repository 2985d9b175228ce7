using System.Security.Cryptography;
using System.Text;

internal static class TripleDesCipher
{
    private static Func<byte[]>? _cryptoKey;
    private static Func<byte[]>? _initializationVector;

    internal static void SetKey(byte[] cryptoKey)
    {
        _cryptoKey = () => cryptoKey;
    }

    internal static void SetIv(byte[] initializationVector)
    {
        _initializationVector = () => initializationVector;
    }

    internal static string Encrypt(string data)
    {
        CheckProvidersInitialized();

        using TripleDES tripleDes = TripleDES.Create();
        using ICryptoTransform cryptoTransform = tripleDes.CreateEncryptor(_cryptoKey!(), _initializationVector!());

        byte[] dataBytes = Encoding.UTF8.GetBytes(data);
        byte[] encryptedBytes = cryptoTransform.TransformFinalBlock(dataBytes, 0, dataBytes.Length);

        string result = Convert.ToBase64String(encryptedBytes);

        return result;
    }

    internal static string Decrypt(string data)
    {
        CheckProvidersInitialized();

        using TripleDES tripleDes = TripleDES.Create();
        using ICryptoTransform cryptoTransform = tripleDes.CreateDecryptor(_cryptoKey!(), _initializationVector!());

        byte[] dataBytes = Convert.FromBase64String(data);
        byte[] decryptedBytes = cryptoTransform.TransformFinalBlock(dataBytes, 0, dataBytes.Length);

        string result = Encoding.UTF8.GetString(decryptedBytes);

        return result;
    }

    private static void CheckProvidersInitialized()
    {
        if (_cryptoKey == null || _initializationVector == null)
        {
            throw new InvalidOperationException("Cryptographic providers not initialized");
        }
    }
}
