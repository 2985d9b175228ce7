/// <summary>
/// Holds mutable static texts for file-error traces and the fallback product name; each starts as
/// an empty string.
/// </summary>
internal static class LicenseMessages
{
	public static string ReadErrorFormat = string.Empty;

	public static string ReadErrorTitle = string.Empty;

	public static string PlaceholderMessage = string.Empty;

	public static string InfoMessage = string.Empty;

	public static string DefaultProductName = string.Empty;

	public static string WriteErrorFormat = string.Empty;

	public static string WriteErrorTitle = string.Empty;
}
