/*
 * Exercises Logger over an in-memory file system. Each entry is formatted as message and level
 * joined by "|", then appended to the configured file. The file is moved to a single archive when
 * the next entry would pass ArchiveAboveSize. The constructor starts every test with a 20-byte
 * limit on logs/a.log. Tests cover entry order, archiving, a config change, concurrent writes, and
 * how ObjectDecoder writes nested exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core;
using SetupRST.Tools.Logging;
using Xunit;

namespace SetupRST.Tests
{
    public class LoggerTests
    {
        private readonly MockSetupFileSystem _fileSystem = new MockSetupFileSystem();
        private readonly Logger _logger;

        public LoggerTests()
        {
            // Only message and level are output, in that order, separated by "|". The
            // secure-directory factory uses the same mock file system.
            _logger = new Logger(Config("logs", "a.log", 20), new ObjectDecoder(),
                new LogEntryFormatter(new[] { LogOutputField.MESSAGE, LogOutputField.LEVEL }, "yyyy", "|"),
                _fileSystem, dir => new SecureDirectory(_fileSystem, dir));
        }

        /// <summary>
        /// The archive name is the log file name with ".old" appended.
        /// </summary>
        private static LoggerConfig Config(string dir, string file, long size) =>
            new LoggerConfig { LogDirPath = dir, LogFileName = file, ArchiveFileName = file + ".old", ArchiveAboveSize = size };

        /// <summary>
        /// File lines are joined with commas, so each expected string lists whole lines.
        /// </summary>
        private string Read(string path) => string.Join(",", _fileSystem.File.ReadAllLines(path));

        [Fact]
        public void WritesFormattedEntriesInOrder()
        {
            _logger.Info("one");
            _logger.Error("two");

            Assert.Equal("one|INFO,two|ERROR", Read("logs/a.log"));
        }

        [Fact]
        public void ArchivesBeforePassingTheSizeAndReplacesTheOldArchive()
        {
            // Each entry is about seven bytes with its line break. After "1" and "2", writing "3"
            // would pass 20 bytes, so 1–2 go to the archive. Writing "5" later replaces that
            // archive with 3–4.
            foreach (char entry in "12345")
            {
                _logger.Info(entry.ToString());
            }

            Assert.Equal("3|INFO,4|INFO", Read("logs/a.log.old"));
            Assert.Equal("5|INFO", Read("logs/a.log"));
        }

        [Fact]
        public void ChangeConfigMovesToTheNewFile()
        {
            _logger.Info("one");
            // After the switch, earlier entries stay in the old file, and new ones go only to the
            // new path.
            _logger.ChangeConfig(Config("other", "b.log", 1000));
            _logger.Warn("two");

            Assert.Equal("one|INFO", Read("logs/a.log"));
            Assert.Equal("two|WARN", Read("other/b.log"));
        }

        [Fact]
        public void EntriesFromManyThreadsDoNotInterleave()
        {
            // The limit is raised so that 200 entries never trigger archiving.
            _logger.ChangeConfig(Config("logs", "a.log", 100000));

            Parallel.For(0, 200, i => _logger.Info("entry"));

            // All 200 lines must be whole, which shows that each write is done under one lock.
            Assert.Equal(string.Join(",", Enumerable.Repeat("entry|INFO", 200)), Read("logs/a.log"));
        }

        [Fact]
        public void DecoderWritesNestedExceptionsWithStackTrace()
        {
            // The aggregate holds two inner exceptions, so the decoder has to walk both, not just
            // the first.
            var inner = new AggregateException(new IOException("a"), new ArgumentException("b"));
            var caught = Record.Exception(new Action(() => throw new InvalidOperationException("outer", inner)));

            // (?s) lets "." span lines. The pattern wants the outer type and message, a stack
            // trace naming this class, then each inner exception after " ---> " in order, with
            // nothing after "b".
            Assert.Matches("(?s)^System.InvalidOperationException: outer.*LoggerTests.* ---> System.AggregateException: .*"
                + " ---> System.IO.IOException: a.* ---> System.ArgumentException: b$", new ObjectDecoder().Decode(caught));
        }
    }
}
