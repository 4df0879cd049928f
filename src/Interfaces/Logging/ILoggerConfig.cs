namespace Interfaces.Logging
{
    public interface ILoggerConfig
    {
        string LogDirPath { get; set; }
        string LogFileName { get; set; }
        string ArchiveFileName { get; set; }

        /// <summary>
        /// Size in bytes past which the log file moves to ArchiveFileName.
        /// </summary>
        long ArchiveAboveSize { get; set; }
    }
}
