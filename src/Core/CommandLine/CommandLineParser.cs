/*
 * Turns the argument array into settings on a Config. Each argument is looked up in a fixed table
 * of options, and each option holds a parameter count and an action that writes into the Config.
 * Parse walks the arguments left to right, takes each option's parameters from the arguments after
 * it and applies the action at once, so a repeated option such as a second -logDir overwrites the
 * first. Options that choose a setup mode go through SetMode, which rejects a second, different
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CommandLine.Options;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.CommandLine
{
    /// <summary>
    /// Reads the command line into a Config. Options start with "-", "--" or "/" and their names
    /// are not case sensitive.
    /// </summary>
    public class CommandLineParser
    {
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly List<CommandLineOption> _options;

        public CommandLineParser(ILogger logger, IFileSystem fileSystem)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            // The third argument marks whether help prints the option, and the trailing names set
            // how many parameters must follow it on the command line.
            _options = new List<CommandLineOption>
            {
                new CommandLineOption("help", "?", true, "Prints this help.",
                    (c, p) => SetMode(c, SetupMode.Help)),
                new CommandLineOption("silent", "s", true, "Installs without the wizard. Requires -acceptEULA.",
                    (c, p) => c.SilentMode = true),
                new CommandLineOption("acceptEULA", null, true, "Accepts the End User License Agreement. Mandatory with -silent.",
                    (c, p) => c.AcceptEula = true),
                new CommandLineOption("logDir", null, true, "Writes the log file SetupRST.log to the given folder.",
                    (c, p) => c.LogDirPath = p[0], "dir"),
                new CommandLineOption("logFile", null, true, "Writes the log to the given file. Takes precedence over -logDir.",
                    (c, p) => c.LogFilePath = p[0], "file"),
                new CommandLineOption("extractDrivers", null, true, "Extracts the driver packages to the given folder and installs nothing.",
                    (c, p) => { SetMode(c, SetupMode.ExtractDrivers); c.ExtractDriversRootPath = p[0]; }, "path"),
                new CommandLineOption("noDriver", null, true, "Installs the components without the driver.",
                    (c, p) => c.NoDriver = true),
                new CommandLineOption("onlyDriver", null, true, "Installs only the driver, without the components.",
                    (c, p) => c.OnlyDriver = true),
                new CommandLineOption("raid", null, true, "Installs the RAID driver and components instead of detecting the controller.",
                    (c, p) => SetMode(c, SetupMode.RaidComponents)),
                new CommandLineOption("ahci", null, true, "Installs the AHCI driver and components instead of detecting the controller.",
                    (c, p) => SetMode(c, SetupMode.AhciComponents)),
                new CommandLineOption("vmd", null, true, "Installs the VMD driver and components instead of detecting the controller.",
                    (c, p) => SetMode(c, SetupMode.VmdComponents)),
                new CommandLineOption("raidSwitch", null, true, "Switches the disk controller to RAID; the driver is installed in a safe-mode boot.",
                    (c, p) => SetMode(c, SetupMode.RaidSwitch)),
                new CommandLineOption("raidSwitchResult", null, false, "Finishes the RAID switch after the safe-mode boot.",
                    (c, p) =>
                    {
                        SetMode(c, SetupMode.RaidSwitchResult);
                        // uint.TryParse rejects negative or non-numeric text, so "-1" or "abc"
                        // throws here; the throw expression is why Error returns the exception
                        // instead of throwing it.
                        c.SafeModeInstReturnCode = uint.TryParse(p[0], out uint code) ? code
                            : throw Error($"Invalid return code: {p[0]}");
                        c.SafeModeInstDir = new SecureDirectory(_fileSystem, p[1]);
                    }, "returnCode", "folder"),
                new CommandLineOption("nativeLauncher", null, false, "Launcher that the safe-mode boot runs.",
                    (c, p) => c.NativeLauncherPath = p[0], "path"),
            };
        }

        /// <summary>
        /// Every option, public or not.
        /// </summary>
        public IEnumerable<ICommandLineOption> AvailableOptions => _options;

        /// <summary>
        /// Throws CommandLineParserException on an unknown option, a missing or invalid parameter
        /// and on two different modes.
        /// </summary>
        public void Parse(string[] args, Config.Config config)
        {
            for (int i = 0; i < args.Length; i++)
            {
                CommandLineOption option = FindOption(args[i]) ?? throw Error($"Unknown option: {args[i]}");
                // Skip and Take never run past the end, so a short slice is caught below. "-logDir
                // -silent" yields ["-silent"], which FindOption recognises, so it throws instead
                // of taking -silent as the folder. A value that starts with a dash but names no
                // option is accepted as a parameter.
                string[] values = args.Skip(i + 1).Take(option.ParamsNumber).ToArray();
                if (values.Length < option.ParamsNumber || values.Any(v => FindOption(v) != null))
                {
                    throw Error($"Missing parameter of option {option.FullName}");
                }

                // Skips the consumed parameters; with the loop's i++ the next argument read is the
                // one after them.
                i += option.ParamsNumber;
                _logger.Info($"Option: {option.FullName} {string.Join(" ", values)}");
                option.Apply(config, values);
            }
        }

        /// <summary>
        /// Strips the prefix as Program.IsSilent does: "--" or one "-" or "/".
        /// </summary>
        private CommandLineOption FindOption(string arg)
        {
            // Arguments shorter than two characters or without a leading - or / are never options;
            // this is also how parameter values are told apart from options.
            if (string.IsNullOrEmpty(arg) || arg.Length < 2 || (arg[0] != '-' && arg[0] != '/'))
            {
                return null;
            }

            // "--help" and "-help" both give "help", and "/?" gives "?"; "---x" keeps "-x" and
            // matches nothing. Options with no short name compare against null there and never
            // match by short name.
            string name = (arg[0] == '-' && arg[1] == '-') ? arg.Remove(0, 2) : arg.Remove(0, 1);
            return _options.FirstOrDefault(o => string.Equals(o.FullName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(o.ShortName, name, StringComparison.OrdinalIgnoreCase));
        }

        private static void SetMode(Config.Config config, SetupMode mode)
        {
            // Repeating the same mode is allowed, so "-raid -raid" passes while "-raid -ahci"
            // throws. Help is a mode too, so it also conflicts with any other mode option.
            if (config.SetupMode != SetupMode.Default && config.SetupMode != mode)
            {
                throw Error($"Conflicting options: {config.SetupMode} and {mode}");
            }

            config.SetupMode = mode;
        }

        /// <summary>
        /// Returns rather than throws, so callers can use it in throw expressions such as ?? throw.
        /// </summary>
        private static CommandLineParserException Error(string message)
        {
            return new CommandLineParserException(InternalErrorCode.Setup_CommandLineParserError, message);
        }
    }
}
