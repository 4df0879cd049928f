/*
 * Checks how CommandLineParser maps arguments onto a Config: the mode options, flags and paths,
 * the safe-mode result options, the rejected inputs and the public help list. Each test splits its
 * string on single spaces, so no argument here can hold a space. Each parse writes into a fresh
 * Config, using an in-memory logger and file system.
 */
using System;
using System.Linq;
using Core.CommandLine;
using Core.Config;
using Interfaces.Core;
using Xunit;

namespace SetupRST.Tests
{
    public class CommandLineParserTests
    {
        private readonly MockSetupFileSystem _fileSystem = new MockSetupFileSystem();
        private readonly CommandLineParser _parser;

        public CommandLineParserTests()
        {
            _parser = new CommandLineParser(new MemoryLogger(), _fileSystem);
        }

        private Config Parse(string args)
        {
            var config = new Config();
            _parser.Parse(args.Split(' '), config);
            return config;
        }

        /// <summary>
        /// Option names match with a /, - or -- prefix and in any letter case; repeating the same
        /// mode option, as in --vmd -VMD, is accepted.
        /// </summary>
        [Theory]
        [InlineData("/?", SetupMode.Help)]
        [InlineData("--HELP", SetupMode.Help)]
        [InlineData("-Raid", SetupMode.RaidComponents)]
        [InlineData("/AHCI", SetupMode.AhciComponents)]
        [InlineData("--vmd -VMD", SetupMode.VmdComponents)]
        [InlineData("-raidswitch", SetupMode.RaidSwitch)]
        public void ModeOptionsSetTheMode(string args, SetupMode expected)
        {
            Assert.Equal(expected, Parse(args).SetupMode);
        }

        [Fact]
        public void FlagAndPathOptionsSetTheConfig()
        {
            // Options that take a value consume the next argument; -extractDrivers also switches
            // the mode to ExtractDrivers besides setting its root path.
            var config = Parse("-S /acceptEula --LOGDIR logs -logfile my.log /NoDriver --EXTRACTdrivers out");

            Assert.True(config.SilentMode && config.AcceptEula && config.NoDriver && !config.OnlyDriver);
            Assert.Equal("logs|my.log|out", $"{config.LogDirPath}|{config.LogFilePath}|{config.ExtractDriversRootPath}");
            Assert.Equal(SetupMode.ExtractDrivers, config.SetupMode);
        }

        [Fact]
        public void SafeModeLauncherOptionsSetResultAndSecureFolder()
        {
            // The parser turns the folder argument into a secure directory that exists in the mock
            // file system and reads 3010 as an unsigned code.
            var config = Parse("/raidSwitchResult 3010 safe --NativeLauncher l.exe");

            Assert.Equal(SetupMode.RaidSwitchResult, config.SetupMode);
            Assert.Equal(3010u, config.SafeModeInstReturnCode);
            Assert.True(_fileSystem.Directory.Exists(config.SafeModeInstDir.SecurePath));
            Assert.Equal("l.exe", config.NativeLauncherPath);
        }

        /// <summary>
        /// Rejected in turn: an unknown option, a bare word, a value option at the end, a value
        /// option followed by another option, a non-numeric result code, and two different mode
        /// options.
        /// </summary>
        [Theory]
        [InlineData("-unknown")]
        [InlineData("raid")]
        [InlineData("-logDir")]
        [InlineData("-extractDrivers -s")]
        [InlineData("-raidSwitchResult x safe")]
        [InlineData("-raid /vmd")]
        public void BadCommandLinesThrowParserError(string args)
        {
            var exception = Assert.Throws<CommandLineParserException>(() => Parse(args));

            Assert.Equal(InternalErrorCode.Setup_CommandLineParserError, exception.InternalErrorCode);
        }

        /// <summary>
        /// Validate reports its failures inside an AggregateException: silent mode needs
        /// acceptEULA, and noDriver excludes onlyDriver. A null expectation passes when nothing is
        /// thrown, because the chain then yields null.
        /// </summary>
        [Theory]
        [InlineData("-s", InternalErrorCode.Setup_Eula_Not_Accepted)]
        [InlineData("-s -acceptEULA", null)]
        [InlineData("-noDriver -onlyDriver", InternalErrorCode.Setup_CommandLineParserError)]
        public void ValidateEnforcesEulaAndDriverRules(string args, InternalErrorCode? expected)
        {
            var config = Parse(args);

            var exception = Record.Exception(() => config.Validate()) as AggregateException;

            Assert.Equal(expected, exception?.InnerExceptions.OfType<CommandLineParserException>().Single().InternalErrorCode);
        }

        [Fact]
        public void HelpListsOnlyPublicOptions()
        {
            // Each entry is FullName, a space and ShortName, so options without a short name end
            // in a space; raidSwitchResult and nativeLauncher are not public and stay out of the
            // list.
            var expected = "help ?,silent s,acceptEULA ,logDir ,logFile ,extractDrivers ,noDriver ,onlyDriver ,raid ,ahci ,vmd ,raidSwitch ";

            Assert.Equal(expected, string.Join(",", _parser.AvailableOptions.Where(o => o.Public).Select(o => o.FullName + " " + o.ShortName)));
        }
    }
}
