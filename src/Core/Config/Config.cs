using System;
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

        public void Validate()
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
