using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// Microsoft.Extensions.Logging provider that writes through <see cref="ApplicationLog"/>.
/// </summary>
public sealed class ApplicationLogLoggerProvider : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName) => new Logger(categoryName);

    public void Dispose()
    {
    }

    private class Logger : ILogger
    {
        private readonly string _categoryName;

        public Logger(string categoryName)
        {
            _categoryName = categoryName;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var message = $"{_categoryName}: {formatter(state, exception)}";
            if (logLevel >= LogLevel.Error)
            {
                ApplicationLog.WriteError(exception == null ? message : message + Environment.NewLine + exception);
            }
            else
            {
                ApplicationLog.WriteInfo(message);
            }
        }
    }
}
