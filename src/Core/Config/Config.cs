/*
 * Holds the settings that the command-line options write. It also checks the rules that span more
 * than one option, which needs every option to have been read first.
 */
using System;
using System.Collections.Generic;
using Core.CommandLine;
using Interfaces.Core;

namespace Core.Config
{
    /// <summary>
    /// What the command line sets.
    /// </summary>
    public class Config
    {
        public SetupMode SetupMode { get; set; }
        public bool SilentMode { get; set; }
        public bool AcceptEula { get; set; }
        public string LogDirPath { get; set; }
        public string LogFilePath { get; set; }
        public string ExtractDriversRootPath { get; set; }
        public bool NoDriver { get; set; }
        public bool OnlyDriver { get; set; }
        public uint SafeModeInstReturnCode { get; set; }
        public ISecureDirectory SafeModeInstDir { get; set; }
        public string NativeLauncherPath { get; set; }

        /// <summary>
        /// Throws an AggregateException of CommandLineParserException for every rule broken:
        /// silent mode without the EULA accepted, or noDriver together with onlyDriver.
        /// </summary>
        public void Validate()
        {
            // Errors are gathered before throwing, so one call reports every broken rule; "-silent
            // -noDriver -onlyDriver" throws one AggregateException holding two exceptions.
            var errors = new List<Exception>();
            // This cannot be checked while parsing, because -acceptEULA may come after -silent on
            // the command line.
            if (SilentMode && !AcceptEula)
            {
                errors.Add(new CommandLineParserException(InternalErrorCode.Setup_Eula_Not_Accepted,
                    "Silent mode requires the acceptEULA option."));
            }

            if (NoDriver && OnlyDriver)
            {
                errors.Add(new CommandLineParserException(InternalErrorCode.Setup_CommandLineParserError,
                    "The noDriver and onlyDriver options exclude each other."));
            }

            // With no broken rule, Validate returns normally and changes nothing.
            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }
        }
    }
}
