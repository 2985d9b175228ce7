using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Shared;

public static class SharedObjectExtensions
{
    public static string ToJson(this object value)
    {
        return JsonConvert.SerializeObject(value, JsonSettings.Default);
    }

    public static T MustNotBeNull<T>(this T? value, string name) where T : class
    {
        return value ?? throw new InvalidOperationException(name + " must not be null.");
    }
}
