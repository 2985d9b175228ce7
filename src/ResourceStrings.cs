/// <summary>
/// The program's string table: exactly the ids that the code reads.
/// </summary>
internal static class ResourceStrings
{
	private const string WhiteSpace = " \t\r\n";
	private const string WhiteSpaceAndDashes = " \t\r\n-";
	private const string TrialToken = "trial";
	private const string LocatorSeparator = "|";

	internal static string GetString(int id)
	{
		return id switch
		{
			22319 or 22308 => WhiteSpace,
			22298 or 22527 => "Modulus",
			22305 or 22519 => "Exponent",
			22290 => "P",
			22277 => "Q",
			22274 or 22497 => "DP",
			22279 or 22492 => "DQ",
			22284 or 22504 => "InverseQ",
			22525 => "D",
			22495 => "Unknown RSA key element: {0}",
			22467 => "-",
			22461 => "X2",
			22456 or 22138 => WhiteSpaceAndDashes,
			22454 => "Invalid hex string.",
			22271 => ": ",
			23984 => "ManicTime Server document version",
			24004 => "Users",
			23949 => ".",
			22835 => "Licensing",
			22786 => "document",
			23029 => "The licence parameters document has no signature.",
			22985 or 22977 => "license",
			22969 => "No valid licence was found.",
			22688 => "{0}/{1}.lic",
			23951 => "The licence key is not valid.",
			23668 => "licensing",
			23650 => "ManicTime Server",
			23709 or 23701 => TrialToken,
			23707 or 23699 => LocatorSeparator,
			22676 => "ManicTimeServer.LicenseParameters.xml",
			22343 => "licenseReferenceDate",
			_ => throw new ArgumentOutOfRangeException(nameof(id), id, "Unknown string id.")
		};
	}
}
