/*
 * Turns a name and a license key into ReportOptions by activating the key against a document named
 * by a resource string. It then checks the license name's first three characters against a hash
 * bucket of the name and decodes the expiry date and an optional seat count. Any failure returns
 * null. The expired flag compares the expiry date with a date read from app settings.
 */
using System;
using Oblatix.ManicTime.Server.Licensing;
using Oblatix.ManicTime.Shared.AppSettings;

internal class SettingsLicenseValidator : IStringResolver
{
	private readonly FileLicenseProvider _fileLicenseService;
	private readonly GlobalAppSettings _appSettings;
	private readonly string _licensedAsmName = ResourceStrings.GetString(22676);

	public SettingsLicenseValidator(FileLicenseProvider fileLicenseService, GlobalAppSettings appSettings)
	{
		_fileLicenseService = fileLicenseService;
		_appSettings = appSettings;
	}

	public ReportOptions Resolve(string name, string licenseKey)
	{
		DateOnly referenceDate = _appSettings.GetSnapshot(null, false).Get<DateOnly>(ResourceStrings.GetString(22343));

		ProductLicense license = _fileLicenseService.ActivateLicenseKey(_licensedAsmName, licenseKey);
		if (license == null)
		{
			return null;
		}

		LicenseKeyInfo keyInfo = new LicenseKeyInfo(license.LicenseName);
		// The bucket is left-padded to three characters and compared ordinally and
		// case-sensitively with the key prefix.
		bool isMatch = keyInfo.Key == CryptoUtil.HashToBucket(name).PadLeft(3, (char)BinaryArrayLoader.GetInt(21));
		if (!isMatch)
		{
			return null;
		}

		// Expiry on the reference date itself does not count as expired, because the comparison is
		// strictly less than.
		return new ReportOptions(keyInfo.ExpiryDate < referenceDate,
								 keyInfo.ExpiryDate,
								 keyInfo.SeatCount,
								 LicenseKeyHashGenerator.GenerateHash(licenseKey));
	}

	private class LicenseKeyInfo
	{
		private readonly string _key;
		private readonly DateOnly _expiryDate;
		private readonly int? _seatCount;

		public string Key => _key;

		public DateOnly ExpiryDate => _expiryDate;

		public int? SeatCount => _seatCount;

		/// <summary>
		/// The license name needs at least 6 characters or Substring throws. Characters 0–2 are the
		/// key, and characters 3–5 are a day offset from January 1 of a loaded year. A seat count
		/// is read only when the length equals a loaded value.
		/// </summary>
		public LicenseKeyInfo(string licenseName)
		{
			_key = licenseName.Substring(0, 3);
			_expiryDate = new DateOnly(BinaryArrayLoader.GetInt(22), 1, 1).AddDays(DecodeDays(licenseName.Substring(3, 3)));

			int? seatCount;
			if (licenseName.Length != BinaryArrayLoader.GetInt(23))
			{
				seatCount = null;
			}
			else
			{
				seatCount = DecodeSeats(licenseName.Substring(BinaryArrayLoader.GetInt(24), BinaryArrayLoader.GetInt(19)));
			}

			_seatCount = seatCount;
		}

		/// <summary>
		/// The three values are read as base-radix digits with the most significant first, so
		/// values 1, 2, 3 give radix² + 2·radix + 3.
		/// </summary>
		private static int DecodeDays(string text)
		{
			byte[] values = CharByteCodec.EncodeToBytes(text);
			int radix = BinaryArrayLoader.GetInt(3);
			return values[0] * radix * radix + values[1] * radix + values[2];
		}

		/// <summary>
		/// Four digits are read the same way, so values 0, 0, 1, 2 give radix + 2.
		/// </summary>
		private static int DecodeSeats(string text)
		{
			byte[] values = CharByteCodec.EncodeToBytes(text);
			int radix = BinaryArrayLoader.GetInt(3);
			return values[0] * radix * radix * radix + values[1] * radix * radix + values[2] * radix + values[3];
		}
	}
}
