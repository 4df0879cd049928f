/*
 * Settings read by Logger.ChangeConfig; ArchiveAboveSize is compared in bytes with the file length
 * plus the entry's size.
 */
using Interfaces.Logging;

namespace SetupRST.Tools.Logging
{
    public class LoggerConfig : ILoggerConfig
    {
        public string LogDirPath { get; set; }
        public string LogFileName { get; set; }
        public string ArchiveFileName { get; set; }
        public long ArchiveAboveSize { get; set; }
    }
}
