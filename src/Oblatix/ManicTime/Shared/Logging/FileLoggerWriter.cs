namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// Appends log lines to &lt;logsDir&gt;/ManicTimeServer.log.
/// </summary>
public class FileLoggerWriter
{
    private readonly object _syncRoot = new();

    public FileLoggerWriter(string logsDir)
    {
        FilePath = Path.Combine(logsDir, "ManicTimeServer.log");
    }

    public string FilePath { get; }

    public void Write(string level, string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}";
        lock (_syncRoot)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.AppendAllText(FilePath, line);
        }
    }
}
