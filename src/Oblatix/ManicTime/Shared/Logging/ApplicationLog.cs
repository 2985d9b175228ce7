using System.Globalization;
using Oblatix.ManicTime.Shared.Logging.LogEntries;

namespace Oblatix.ManicTime.Shared.Logging;

public static class ApplicationLog
{
    private static FileLoggerWriter? _writer;

    public static void Initialize(FileLoggerWriter writer)
    {
        _writer = writer;
    }

    public static void WriteInfo(string message)
    {
        _writer?.Write("INFO", message);
    }

    public static void WriteInfo(string format, params object[] args)
    {
        WriteInfo(string.Format(CultureInfo.InvariantCulture, format, args));
    }

    public static void WriteInfo(ApplicationStopLogEntry logEntry)
    {
        WriteInfo(logEntry.Message);
    }

    public static void WriteError(string message)
    {
        _writer?.Write("ERROR", message);
    }

    public static void WriteError(Exception exception)
    {
        WriteError(exception.ToString());
    }
}
