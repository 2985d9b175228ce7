/// <summary>
/// Returns a fixed display string looked up by numeric resource identifier.
/// </summary>
internal class ConstantTextProvider
{
    public string GetDisplayText()
    {
        return ResourceStrings.GetString(23650);
    }
}
