internal static class CryptoSetup
{
    internal static void LoadKey()
    {
        byte[] cryptoKey = "01PqkfvV1yUrdytEvxjbQSQt".Select(a => (byte)a).ToArray();
        TripleDesCipher.SetKey(cryptoKey);
        XmlCipher.SetKey(Convert.FromBase64String("RvGTVjCeH+REOjpft/YDgXMaKSmAMvS/ekv3J7/zEmc="));
    }

    internal static void LoadIv()
    {
        byte[] initializationVector = ".<=#P>^?".Select(a => (byte)a).ToArray();
        TripleDesCipher.SetIv(initializationVector);
        XmlCipher.SetIv(Convert.FromBase64String("y5KS/kRgAMUYgZaOCMwslA=="));
    }
}
