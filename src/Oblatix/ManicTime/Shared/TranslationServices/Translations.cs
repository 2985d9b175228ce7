namespace Oblatix.ManicTime.Shared.TranslationServices;

public class Translations
{
    private readonly IReadOnlyDictionary<string, string> _texts;

    public Translations(IReadOnlyDictionary<string, string> texts)
    {
        _texts = texts;
    }

    public string Get(string key) => _texts.GetValueOrDefault(key, key);
}
