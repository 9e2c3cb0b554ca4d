/*
 * File-backed logger. The constructor creates or truncates the file, wraps it in a synchronized
 * UTF-8 writer and starts a timer that flushes every two seconds, so lines reach disk in batches
 * rather than one per call. If opening fails, the exception is swallowed, the fields stay null and
 * every log method does nothing.
 */
using System.Text;
#pragma warning disable CS4014

namespace Diomedes.Shared.Logging
{
    public class FileLogger : IDiomedesLogger, IDisposable, IAsyncDisposable
    {
        private readonly FileStream? _stream;
        private readonly TextWriter? _writer;
        private readonly Timer? _timer;

        public FileLogger(string filePath)
        {
            try
            {
                _stream = new FileStream(filePath, FileMode.Create);
                _writer = TextWriter.Synchronized(new StreamWriter(_stream, Encoding.UTF8));

                // The first flush runs after 2000 ms, and later flushes follow every 2000 ms on a
                // thread-pool thread. The synchronized writer lets these flushes run alongside log
                // calls.
                _timer = new Timer((_) => _writer.Flush(), null, 2000, 2000);
            }
            catch (Exception)
            {
            }
        }

        public void LogDebug(object message)
        {
            _writer?.WriteLine($"[DEBUG] {message}");
        }

        public void LogInfo(object message)
        {
            _writer?.WriteLine($"[INFO] {message}");
        }

        public void LogWarn(object message)
        {
            _writer?.WriteLine($"[WARN] {message}");
        }

        public void LogError(object message)
        {
            _writer?.WriteLine($"[ERROR] {message}");
        }

        public void Dispose()
        {
            // The timer is stopped before the writer is disposed, so no scheduled flush touches a
            // closed writer. Disposing the writer flushes any remaining text, and the stream is
            // disposed last.
            _timer?.DisposeAsync().AsTask().Wait(); // waits for a flush that is running
            _writer?.Dispose();
            _stream?.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            if (_timer != null)
                await _timer.DisposeAsync();

            if (_writer != null)
                await _writer.DisposeAsync();

            if (_stream != null)
                await _stream.DisposeAsync();
        }
    }
}
