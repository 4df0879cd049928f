/*
 * Test doubles for the setup's services: each returns values that tests set and records its calls
 * in counters or lists for tests to inspect. FakeProcedure implements every procedure interface at
 * once, so one object can stand in for any of them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.SetupProcedures;

namespace SetupRST.Tests
{
    /// <summary>
    /// Logger that keeps its entries in memory.
    /// </summary>
    public class MemoryLogger : ILogger
    {
        public List<string> Entries { get; } = new List<string>();

        public void Info(string message) => Entries.Add("INFO " + message);
        public void Warn(string message) => Entries.Add("WARN " + message);
        /// <summary>
        /// The overloads that take an exception keep only the message text, so tests match entries
        /// on the level and message alone.
        /// </summary>
        public void Warn(Exception exception, string message) => Entries.Add("WARN " + message);
        public void Error(string message) => Entries.Add("ERROR " + message);
        /// <summary>
        /// This overload records exception.Message, not the decoded stack trace.
        /// </summary>
        public void Error(Exception exception) => Entries.Add("ERROR " + exception.Message);
        public void Error(Exception exception, string message) => Entries.Add("ERROR " + message);
        public void ChangeConfig(ILoggerConfig config) { }
    }

    /// <summary>
    /// A procedure that returns the given result.
    /// </summary>
    public class FakeProcedure : IBaseSetupProcedure, IExtractDriversSetupProcedure, IRaidSwitchSetupProcedure, IRaidSwitchFinalizeSetupProcedure
    {
        /// <summary>
        /// Tests replace Result to drive another outcome; Runs counts every RunSetup call.
        /// </summary>
        public ISetupResult Result { get; set; } = new SetupResult(true, false);
        public int Runs { get; private set; }

        /// <summary>
        /// Settable state that the procedure interfaces require; the fake itself reads none of it.
        /// </summary>
        public bool WillInstallHsa { get; set; }
        public bool WillInstallPinning { get; set; }
        public string DestinationRootDirectory { get; set; }
        public string NativeLauncherPath { get; set; }
        public WindowsError SafeModeReturnCode { get; set; }
        public ISecureDirectory SafeModeTmpDirectory { get; set; }

        /// <summary>
        /// Ignores the progress and completes at once, so nothing is ever reported.
        /// </summary>
        public Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            Runs++;
            return Task.FromResult(Result);
        }
    }

    public class FakeSecureDirectory : ISecureDirectory
    {
        public string SecurePath { get; set; } = "secure";
        public int Disposals { get; private set; }

        /// <summary>
        /// Counts Dispose calls, so a test can check how often a secure folder was released.
        /// </summary>
        public void Dispose() => Disposals++;
    }

    public class FakeRebootPendingApi : IRebootPendingApi
    {
        public bool IsRebootPending { get; set; }
    }

    public class FakeDowngradeGuard : IDowngradeGuard
    {
        /// <summary>
        /// Allowed by default; Asked records each version queried, in call order.
        /// </summary>
        public bool Allowed { get; set; } = true;
        public List<Version> Asked { get; } = new List<Version>();
        public int Installs { get; private set; }

        public Task<bool> IsAllowedAsync(Version version)
        {
            Asked.Add(version);
            return Task.FromResult(Allowed);
        }

        public Task InstallAsync()
        {
            Installs++;
            return Task.CompletedTask;
        }
    }

    public class FakePlatformConfiguration : IPlatformConfiguration
    {
        /// <summary>
        /// Supported when any of the three modes is set; DetectPlatformConfiguration does nothing,
        /// so tests set the flags directly.
        /// </summary>
        public bool IsPlatformSupported => IsVmdSupported || IsAhciSupported || IsRaidSupported;
        public bool IsVmdSupported { get; set; }
        public bool IsAhciSupported { get; set; }
        public bool IsRaidSupported { get; set; }

        public void DetectPlatformConfiguration() { }
    }
}
