using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Shared;

public static class SharedObjectExtensions
{
    public static string ToJson(this object value)
    {
        return JsonConvert.SerializeObject(value, JsonSettings.Default);
    }
}
