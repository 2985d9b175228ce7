namespace Oblatix.ManicTime.Shared.TranslationServices;

/// <summary>
/// The report texts; the server speaks English.
/// </summary>
public class TranslationCache
{
    private static readonly Translations English = new(new Dictionary<string, string>
    {
        ["WorkStatus.Overtime"] = "Overtime",
        ["WorkStatus.Undertime"] = "Undertime",
        ["WorkStatus.OnTime"] = "On time"
    });

    public Task<Translations> GetTranslationAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(English);
    }
}
