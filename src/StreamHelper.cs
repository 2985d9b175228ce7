using System.IO.Compression;

internal static class StreamHelper
{
	public static void Decompress(Stream input, Stream output)
	{
		using var deflate = new DeflateStream(input, CompressionMode.Decompress, leaveOpen: true);
		deflate.CopyTo(output);
	}
}
