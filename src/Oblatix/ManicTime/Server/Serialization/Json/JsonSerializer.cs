/*
 * Wraps Newtonsoft.Json so that all three methods serialize and deserialize with the same
 * JsonSettings.Default.
 */
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Server.Serialization.Json;

/// <summary>
/// Serializes objects to JSON using Newtonsoft.Json
/// </summary>
public static class JsonSerializer
{
    public static string Serialize(object value)
    {
#pragma warning disable CA1869
        return Newtonsoft.Json.JsonConvert.SerializeObject(value, JsonSettings.Default);
#pragma warning restore CA1869
    }

    /// <summary>
    /// Use this overload when the target type is known only at runtime.
    /// </summary>
    public static object? Deserialize(string value, Type type)
    {
#pragma warning disable CA1869
        return Newtonsoft.Json.JsonConvert.DeserializeObject(value, type, JsonSettings.Default);
#pragma warning restore CA1869
    }

    public static T? Deserialize<T>(string value)
    {
#pragma warning disable CA1869
        // The result can be null, for example when the input is the JSON literal null.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<T?>(value, JsonSettings.Default);
#pragma warning restore CA1869
    }
}
