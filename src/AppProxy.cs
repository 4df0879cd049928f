/*
 * Turns the command line into a running setup. AppProxy creates a file logger at a default
 * location, parses the arguments into Config, and answers parse errors and help requests directly
 * with an exit code. Otherwise it constructs the WPF App and returns the code from App.Run. When
 * the command line names a log folder or file, the logger is reconfigured after parsing, so
 * earlier entries stay at the default location. ConsoleManager wraps each console write so this
 * windowed process can print into the console of the process that started it.
 */
using Core;
using Core.CommandLine;
using Core.Config;
using SetupRST.Utils;
using System;
using System.IO;
using System.Windows;
using Interfaces.Core;
using Interfaces.Logging;
using SetupRST.Tools;
using SetupRST.Tools.Logging;
using Interfaces.Core.SystemApi;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq;
using Core.CommandLine.Options;
using System.Runtime.InteropServices;
using Core.SystemApi;

namespace SetupRST
{
    /// <summary>
    /// Static class for console only - manages the console.
    /// </summary>
    static class ConsoleManager
    {
        internal const int ATTACH_PARENT_PROCESS = -1; // why -1? - https://msdn.microsoft.com/en-us/library/windows/desktop/ms681952(v=vs.85).aspx
        internal const UInt32 WM_CHAR = 0X0102;
        internal const int VK_RETURN = 0x0D;
        internal const int WM_KEYDOWN = 0x100;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern int SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// Attaches console to process
        /// </summary>
        internal static void AttachConsole()
        {
            // Succeeds only when the parent process has a console. Only then is output switched to
            // UTF-8, so characters such as ® are encoded as UTF-8; callers write to Console either
            // way.
            if (AttachConsole(ATTACH_PARENT_PROCESS))
            {
                Console.OutputEncoding = System.Text.Encoding.UTF8;
                // Empty line on attach to separate from previous input
                Console.WriteLine();
            }
        }


        /// <summary>
        /// Detaches console from process
        /// </summary>
        internal static void DetachConsole()
        {
            var cWin = GetConsoleWindow();
            if (cWin != IntPtr.Zero)
            {
                // Sends an Enter character to the console window before releasing it, so the
                // parent shell receives a line end after this output.
                SendMessage(cWin, WM_CHAR, (IntPtr)VK_RETURN, IntPtr.Zero);
            }
            FreeConsole();
        }
    }


    /// <summary>
    /// Fixed versions that are written to the log at start and shown in the help banner.
    /// </summary>
    public static class PackageVersions
    {
        public static Version KitVersion = new Version("18.1.6.1039");
        public static Version InstallerVersion = new Version("18.0.0.640");
    }

    /// <summary>
    /// Runs in additional AppDomain started by Program.Main().
    /// Detaches from console to not interfere with WPF.
    /// </summary>
    class AppProxy : MarshalByRefObject
    {
        private const string defaultLogArchiveSuffix = ".old";
        private const string defaultLogFileName = "SetupRST.log";

        private IFileSystem _fileSystem;
        private ILogger _logger;

        /// <summary>
        /// The logger is built before any parsing, with the default configuration, so parse errors
        /// are logged too. Entries are formatted as level, date-time and message joined by "|".
        /// </summary>
        internal AppProxy()
        {
            var loggerConfig = GetLoggerConfig();
            var objectDecoder = new ObjectDecoder();
            var logEntryFormatter = new LogEntryFormatter(
                new[] { LogOutputField.LEVEL, LogOutputField.DATE_TIME, LogOutputField.MESSAGE },
                "yyyy/MM/dd HH:mm:ss",
                "|");
            _fileSystem = new FileSystem();

            _logger = new Logger(loggerConfig, objectDecoder, logEntryFormatter, _fileSystem,
                dir => new SecureDirectory(_fileSystem, dir));
        }

        /// <summary>
        /// Returns the process exit code. Parse failures give INVALID_COMMAND_LINE, help gives
        /// SUCCESS, and all other runs give whatever App leaves in its exit code.
        /// </summary>
        internal int RunApp(string[] args)
        {
            _logger.Info("Start");
            _logger.Info($"Command: {string.Join(" ", Environment.GetCommandLineArgs())}");
            _logger.Info($"InstallerVersion: {PackageVersions.InstallerVersion} KitVersion: {PackageVersions.KitVersion}");

            Config config = new Config();

            CommandLineParser commandLineParser;
            try
            {
                commandLineParser = new CommandLineParser(_logger, _fileSystem);
                commandLineParser.Parse(args, config);
                // Validation runs after parsing, and either step can throw one of the exceptions
                // caught below.
                config.Validate();
            }
            catch (CommandLineParserException ex)
            {
                _logger.Error(ex);
                LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                return (int)WindowsError.INVALID_COMMAND_LINE;
            }
            catch (AggregateException ex)
            {
                // Handling of EULA acceptance error, when spawning app in a separate process from console.
                // Otherwise, if not accepted in silent mode, it will fail before showing the message.
                if (ex.InnerExceptions.OfType<CommandLineParserException>().Any(c => c.InternalErrorCode == Interfaces.Core.InternalErrorCode.Setup_Eula_Not_Accepted))
                {
                    // The EULA notice goes to the parent console and is not shown in a window.
                    ConsoleManager.AttachConsole();
                    Console.WriteLine("The silent mode installation (/s) requires confirmation of End User License Agreement by providing mandatory command line option /acceptEULA.");
                    Console.WriteLine("Please read the EULA in the GUI installer before accepting it on the command line.");
                    ConsoleManager.DetachConsole();
                }

                _logger.Error(ex);
                LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                return (int)WindowsError.INVALID_COMMAND_LINE;
            }

            // Reconfigures when either path is given. A file path takes precedence over the
            // directory, as GetLoggerConfig shows.
            if (!string.IsNullOrEmpty(config.LogDirPath) || !string.IsNullOrEmpty(config.LogFilePath))
            {
                var overridenLoggerConfig = GetLoggerConfig(config.LogDirPath, config.LogFilePath);
                _logger.ChangeConfig(overridenLoggerConfig);
            }

            // Help is answered here and never constructs App.
            if (config.SetupMode == SetupMode.Help)
            {
                PrintHelpToConsole(commandLineParser.AvailableOptions);
                _logger.Info("Help printed to console.");
                LogExitMessage(WindowsError.SUCCESS);
                return (int)WindowsError.SUCCESS;
            }

            // InitializeComponent loads the XAML before Run. Run blocks until shutdown and returns
            // the exit code set in App.OnExit.
            var app = new App(_logger, _fileSystem, config);
            app.InitializeComponent();
            return app.Run();
        }

        private void LogExitMessage(WindowsError windowsError)
        {
            _logger.Info($"Exit with error code: {windowsError}({(int)windowsError:D})");
        }

        /// <summary>
        /// Prints only options marked Public. For example, an option with full name "log", short
        /// name "l" and one parameter "path" prints "[ -log | -l ] &lt;path&gt;" followed by its
        /// description and a blank line.
        /// </summary>
        private static void PrintHelpToConsole(IEnumerable<ICommandLineOption> availableOptions)
        {
            ConsoleManager.AttachConsole();
            Console.WriteLine();
            Console.WriteLine($"Intel® Rapid Storage Technology Setup [Version: {PackageVersions.KitVersion}]");
            Console.WriteLine("©Intel® Corporation. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Help for Setup Command-Line Options:");
            Console.WriteLine("NOTE: Setup flags are NOT case sensitive (i.e. 'a' or 'A' has the same flag value)");
            Console.WriteLine();

            foreach (ICommandLineOption op in availableOptions.Where(o => o.Public))
            {
                Console.Write("[ -" + op.FullName);
                string paramsListStr = string.Empty;
                if (op.ParamsNumber > 0)
                {
                    paramsListStr = string.Join(" ", op.ParamsNames.Select(n => "<" + n + ">"));
                }

                if (op.ShortName.IsNotNull())
                {
                    Console.WriteLine(" | -" + op.ShortName + " ] " + paramsListStr);
                }
                else
                {
                    Console.WriteLine(" ] " + paramsListStr);
                }
                Console.WriteLine(op.Description);
                Console.WriteLine();
            }
            ConsoleManager.DetachConsole();
        }

        /// <summary>
        /// Example: mainLogFilePath "D:\logs\x.log" gives directory "D:\logs", file "x.log" and
        /// archive "x.log.old". A directory alone keeps SetupRST.log. When no directory results,
        /// including a file path without one, the default folder under the user profile is used.
        /// </summary>
        private ILoggerConfig GetLoggerConfig(string logsDirPath = null, string mainLogFilePath = null)
        {
            var logFileName = defaultLogFileName;
            if (!string.IsNullOrEmpty(mainLogFilePath))
            {
                logsDirPath = _fileSystem.Path.GetDirectoryName(mainLogFilePath);
                logFileName = _fileSystem.Path.GetFileName(mainLogFilePath);
            }

            if (string.IsNullOrEmpty(logsDirPath))
            {
                logsDirPath = GetDefaultLogPath();
            }

            return new LoggerConfig()
            {
                LogDirPath = logsDirPath,
                LogFileName = logFileName,
                ArchiveFileName = logFileName + defaultLogArchiveSuffix,
                ArchiveAboveSize = 1048576 * 10 //10MB
            };
        }

        private static string GetDefaultLogPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
                + "\\Intel\\Logs";
        }
    }
}
