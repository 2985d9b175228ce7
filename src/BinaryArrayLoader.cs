/// <summary>
/// The program's number table: exactly the indexes that the code reads.
/// </summary>
internal static class BinaryArrayLoader
{
	internal static int GetInt(int index)
	{
		return index switch
		{
			3 => 16,
			10 => 65521,
			19 => 4,
			21 => '0',
			22 => 2020,
			23 => 10,
			24 => 6,
			25 => 1000,
			34 => 1024,
			35 => 5381,
			_ => throw new ArgumentOutOfRangeException(nameof(index), index, "Unknown number index.")
		};
	}
}
