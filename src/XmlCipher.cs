/*
 * Encrypts and decrypts XElement values with AES under a key and IV given through SetKey and
 * SetIv; both must be set before either call, or the call throws InvalidOperationException.
 * Encryption saves the XML through an encrypting CryptoStream into memory. Decryption writes the
 * ciphertext through a decrypting CryptoStream and parses the result.
 */
using System.Security.Cryptography;
using System.Xml.Linq;

internal static class XmlCipher
{
    /// <summary>
    /// The lambdas hold the caller's arrays, not copies, so later changes to those arrays change
    /// the key or IV used.
    /// </summary>
    private static Func<byte[]> _key;
    private static Func<byte[]> _iv;

    internal static void SetKey(byte[] key)
    {
        _key = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        _iv = () => iv;
    }

    public static byte[] EncryptXml(XElement element)
    {
        if (_key == null || _iv == null)
        {
            throw new InvalidOperationException("Secure xml encryption key not initialized.");
        }

        byte[]? data = null;

        using (Aes myAes = Aes.Create())
        {
            // Aes.Create defaults to CBC with PKCS7 padding; a key that isn't 16, 24 or 32 bytes,
            // or an IV that isn't 16 bytes, throws here.
            using (ICryptoTransform encryptor = myAes.CreateEncryptor(_key(), _iv()))
            {
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        element.Save(csEncrypt);
                        // Writes the last padded block; without it the final bytes would be
                        // missing from msEncrypt.
                        csEncrypt.FlushFinalBlock();
                        msEncrypt.Position = 0;
                        data = msEncrypt.ToArray();
                    }
                }
            }
        }

        return data;
    }

    public static XElement DecryptXml(byte[] cipherText)
    {
        if (_key == null || _iv == null)
        {
            throw new InvalidOperationException("Secure xml decryption key not initialized.");
        }

        XElement? result = null;

        using (Aes myAes = Aes.Create())
        {
            using (ICryptoTransform decryptor = myAes.CreateDecryptor(_key(), _iv()))
            {
                using (var msDecrypt = new MemoryStream())
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(cipherText);
                        // Strips the padding; ciphertext that doesn't end in valid padding throws
                        // here.
                        csDecrypt.FlushFinalBlock();
                        // Rewinds so XElement.Load reads the plaintext from its start.
                        msDecrypt.Position = 0;
                        result = XElement.Load(msDecrypt);
                    }
                }
            }
        }

        return result;
    }
}
