/*
 * Writes log entries as lines appended to a single text file. The provider opens the file once,
 * creating its folder if needed, and gives the same writer and lock to every logger it creates.
 * Entries from all categories therefore go through one stream, one at a time. Each entry holds a
 * local timestamp with milliseconds, the level in upper case, the category and the formatted
 * message, followed by the exception text on later lines when an exception is given.
 */
using System.IO;
using Microsoft.Extensions.Logging;

namespace LedPanelDisplay.Logging;

public class FileLoggerProvider : ILoggerProvider
{
    private readonly StreamWriter _writer;
    private readonly object _lock = new();
    private readonly LogLevel _minLevel;

    public FileLoggerProvider(string logFilePath) : this(logFilePath, LogLevel.Information)
    {
    }

    public FileLoggerProvider(string logFilePath, LogLevel minLevel)
    {
        _minLevel = minLevel;
        var directory = Path.GetDirectoryName(logFilePath);
        // A bare file name has no directory part, and the file is then opened relative to the
        // current directory.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Appending keeps entries from earlier runs, and AutoFlush pushes each line to the file as
        // soon as it is written.
        _writer = new StreamWriter(logFilePath, append: true) { AutoFlush = true };
    }

    public ILogger CreateLogger(string categoryName)
    {
        // Passing the shared lock keeps lines from concurrent loggers whole instead of
        // interleaved.
        return new FileLogger(categoryName, _writer, _lock, _minLevel);
    }

    public void Dispose()
    {
        _writer?.Dispose();
        GC.SuppressFinalize(this);
    }
}

public class FileLogger : ILogger
{
    private readonly string _categoryName;
    private readonly StreamWriter _writer;
    private readonly object _lock;
    private readonly LogLevel _minLevel;

    public FileLogger(string categoryName, StreamWriter writer, object lockObject, LogLevel minLevel = LogLevel.Information)
    {
        _categoryName = categoryName;
        _writer = writer;
        _lock = lockObject;
        _minLevel = minLevel;
    }

    /// <summary>
    /// Scopes are not recorded, so scope data never appears in the file.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel >= _minLevel;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel)) return;

        var message = formatter(state, exception);
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        var level = logLevel.ToString().ToUpper().PadRight(5);
        var logEntry = $"{timestamp} [{level}] {_categoryName}: {message}";

        if (exception != null)
        {
            logEntry += $"{Environment.NewLine}{exception}";
        }

        lock (_lock)
        {
            _writer.WriteLine(logEntry);
        }
    }
}
