// Stand-in for the Karambolo.Extensions.Logging.File package (not served by NuGet here): AddFile
// and the options the installer sets, writing real log files. Written from the installer's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace Karambolo.Extensions.Logging.File
{
    public enum LogFileAccessMode
    {
        /// <summary>
        /// The package also offers other access modes, but this stub has only this one and never
        /// reads the setting: its files always stay open, and each write is flushed.
        /// </summary>
        KeepOpenAndAutoFlush,
    }

    public class LogFileOptions
    {
        /// <summary>File name below RootPath; &lt;date:FORMAT&gt;, &lt;date&gt; and &lt;counter&gt; are filled in.</summary>
        public string Path { get; set; }
    }

    public class FileLoggerOptions
    {
        public string RootPath { get; set; } = ".";
        public string FileEncodingName { get; set; } = "utf-8";
        public string DateFormat { get; set; } = "yyyyMMdd";
        public bool IncludeScopes { get; set; }
        public string CounterFormat { get; set; } = "0";
        public long MaxFileSize { get; set; }
        /// <summary>Entries are written as they come, so no queue ever fills.</summary>
        public int MaxQueueSize { get; set; }
        /// <summary>Files stay open and each entry is flushed at once.</summary>
        public LogFileAccessMode FileAccessMode { get; set; } = LogFileAccessMode.KeepOpenAndAutoFlush;
        public LogFileOptions[] Files { get; set; } = Array.Empty<LogFileOptions>();
    }

    public static class FileLoggerExtensions
    {
        public static ILoggingBuilder AddFile(this ILoggingBuilder builder, Action<FileLoggerOptions> configure)
        {
            var options = new FileLoggerOptions();
            configure(options);
            builder.AddProvider(new FileLoggerProvider(options));
            return builder;
        }
    }

    /// <summary>
    /// Writes every entry to each configured file, moving to the next counter once a file
    /// reaches MaxFileSize.
    /// </summary>
    public sealed class FileLoggerProvider : ILoggerProvider
    {
        private readonly FileLoggerOptions _Options;
        private readonly Encoding _Encoding;
        private readonly Dictionary<LogFileOptions, (string Path, Stream Stream)> _Open = new Dictionary<LogFileOptions, (string, Stream)>();
        private readonly object _Lock = new object();

        public FileLoggerProvider(FileLoggerOptions options)
        {
            _Options = options;
            _Encoding = Encoding.GetEncoding(options.FileEncodingName);
            Directory.CreateDirectory(options.RootPath);
            lock (_Lock)
                foreach (var file in options.Files)
                    Open(file);
        }

        public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

        private string FileName(LogFileOptions file, int counter)
        {
            var now = DateTime.Now;
            var name = Regex.Replace(file.Path, "<date(?::([^>]+))?>", m => now.ToString(m.Groups[1].Success ? m.Groups[1].Value : _Options.DateFormat));
            return System.IO.Path.Combine(_Options.RootPath, name.Replace("<counter>", counter.ToString(_Options.CounterFormat)));
        }

        /// <summary>The file for now: the first counter whose file is still under MaxFileSize.</summary>
        private Stream Open(LogFileOptions file)
        {
            var counter = 0;
            string path;
            while (_Options.MaxFileSize > 0 && new FileInfo(path = FileName(file, counter)).Exists && new FileInfo(path).Length >= _Options.MaxFileSize)
                counter++;
            path = FileName(file, counter);
            if (_Open.TryGetValue(file, out var open))
            {
                if (open.Path == path)
                    return open.Stream;
                open.Stream.Dispose();
            }
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            _Open[file] = (path, stream);
            return stream;
        }

        internal void Write(string text)
        {
            var bytes = _Encoding.GetBytes(text);
            lock (_Lock)
            {
                foreach (var file in _Options.Files)
                {
                    var stream = Open(file);
                    stream.Write(bytes);
                    stream.Flush();
                }
            }
        }

        internal IExternalScopeProvider Scopes { get; } = new LoggerExternalScopeProvider();
        internal bool IncludeScopes => _Options.IncludeScopes;

        public void Dispose()
        {
            lock (_Lock)
            {
                foreach (var open in _Open.Values)
                    open.Stream.Dispose();
                _Open.Clear();
            }
        }
    }

    internal sealed class FileLogger : ILogger
    {
        private readonly FileLoggerProvider _Provider;
        private readonly string _Category;

        public FileLogger(FileLoggerProvider provider, string category)
        {
            _Provider = provider;
            _Category = category;
        }

        public IDisposable BeginScope<TState>(TState state) => _Provider.Scopes.Push(state);

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;
            var text = new StringBuilder($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {logLevel} [{eventId.Id}] {_Category}");
            if (_Provider.IncludeScopes)
                _Provider.Scopes.ForEachScope((scope, sb) => sb.Append(" => ").Append(scope), text);
            text.Append(": ").AppendLine(formatter(state, exception));
            if (exception != null)
                text.AppendLine(exception.ToString());
            _Provider.Write(text.ToString());
        }
    }
}
