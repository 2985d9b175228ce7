namespace Oblatix.ManicTime.Shared.AppSettings;

public static class GlobalAppSettingsSnapshotExtensions
{
    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<string?>("authenticationType") ?? "ManicTime";
    }

    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<string>("dataDir");
    }

    public static string LogsDir(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<string>("logsDir");
    }

    public static DateTime? MinActivityDate(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<DateTime?>("minActivityDate");
    }
}
