/*
 * Writes formatted entries to a log file and rolls that file into a single archive file when the
 * next entry would push it past a size limit. ChangeConfig resolves the directory and both paths.
 * Write reads them under the same lock, so a config change never lands between the size check and
 * the append. Each level method builds its message, adding ObjectDecoder's text for an exception,
 * and passes it to Write with the level name.
 */
using System;
using System.Text;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace SetupRST.Tools.Logging
{
    /// <summary>
    /// Appends entries to LogDirPath\LogFileName; entries from several threads never interleave.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// Guards the path and size fields and the whole check, rotate and append sequence in
        /// Write.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ObjectDecoder _objectDecoder;
        private readonly LogEntryFormatter _formatter;
        private readonly IFileSystem _fileSystem;
        private readonly Func<string, ISecureDirectory> _directoryFactory;
        private long _archiveAboveSize;
        private string _logFilePath;
        private string _archiveFilePath;

        public Logger(ILoggerConfig config, ObjectDecoder objectDecoder, LogEntryFormatter formatter,
            IFileSystem fileSystem, Func<string, ISecureDirectory> directoryFactory)
        {
            _objectDecoder = objectDecoder;
            _formatter = formatter;
            _fileSystem = fileSystem;
            _directoryFactory = directoryFactory;
            ChangeConfig(config);
        }

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Warn(Exception exception, string message) => Write("WARN", message + Environment.NewLine + _objectDecoder.Decode(exception));
        public void Error(string message) => Write("ERROR", message);
        public void Error(Exception exception) => Write("ERROR", _objectDecoder.Decode(exception));
        public void Error(Exception exception, string message) => Write("ERROR", message + Environment.NewLine + _objectDecoder.Decode(exception));

        /// <summary>
        /// The folder comes from the factory and is never disposed here: it keeps the logs.
        /// </summary>
        public void ChangeConfig(ILoggerConfig config)
        {
            // Runs outside the lock, so the factory's directory work does not hold up writers; a
            // new directory object is requested on every config change.
            string directory = _directoryFactory(config.LogDirPath).SecurePath;
            lock (_lock)
            {
                _archiveAboveSize = config.ArchiveAboveSize;
                _logFilePath = _fileSystem.Path.Combine(directory, config.LogFileName);
                _archiveFilePath = _fileSystem.Path.Combine(directory, config.ArchiveFileName);
            }
        }

        /// <summary>
        /// Moves the file to the archive, replacing the older one, before an entry would take it
        /// past ArchiveAboveSize.
        /// </summary>
        private void Write(string level, string message)
        {
            // The timestamp and formatting come before the lock, so entries from racing threads
            // can land in the file slightly out of time order.
            string entry = _formatter.Format(level, DateTime.Now, message) + Environment.NewLine;
            lock (_lock)
            {
                var file = _fileSystem.FileInfo.New(_logFilePath);
                // Only an existing file rotates, and the entry's UTF-8 size is counted: with
                // ArchiveAboveSize 1000, a 990-byte file and a 20-byte entry give 1010 > 1000, so
                // the file is archived and the entry starts a new file.
                if (file.Exists && file.Length + Encoding.UTF8.GetByteCount(entry) > _archiveAboveSize)
                {
                    // The old archive goes first, because FileInfo.MoveTo throws when the target
                    // already exists.
                    _fileSystem.File.Delete(_archiveFilePath);
                    file.MoveTo(_archiveFilePath);
                }

                // After a rotation this creates the log file again.
                _fileSystem.File.AppendAllText(_logFilePath, entry);
            }
        }
    }
}
