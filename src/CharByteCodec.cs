/*
 * Turns a string of hex digits into a byte array with one value from 0 to 15 per character, not
 * per pair; null input returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class CharByteCodec
{
    /// <summary>
    /// Each digit's position in the string becomes its value, so 'A' maps to 10 and 'F' to 15.
    /// </summary>
    private static readonly Dictionary<char, byte> HexToByteDictionary = "0123456789ABCDEF".Select((a, c) => new {Char = a, Value = (byte) c}).ToDictionary(a => a.Char, a => a.Value);


    public static byte[] EncodeToBytes(string data)
    {
        bool hasData = (data == null ? false : true);
        if (!hasData)
        {
            return null;
        }
        var size = data.Length;
        var bytes = new byte[size];
        for (int index = 0; index < bytes.Length; index++)
        {
            bytes[index] = ConvertHexCharToByte(data[index]);
        }

        return bytes;
    }

    private static byte ConvertHexCharToByte(char c)
    {
        // Upper-casing lets lowercase digits match, so "aF" gives {10, 15}; any other character
        // throws.
        bool isKnown = HexToByteDictionary.TryGetValue(Char.ToUpper(c), out var value);
        if (!isKnown)
        {
            var message = $"Invalid hex character: '{c}";
            throw new ArgumentException(message, "c");
        }

        return value;
    }
}
