/*
 * Simulates a setup run for testing the UI: it reports progress step by step with delays, lets the
 * E or A keyboard toggle state inject failures, and otherwise finishes with a failed result
 * carrying three fixed error codes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Interfaces.Core;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    public class FakeSetupProcedure : ISetupProcedure
    {
        private const int _progressDelayMs = 100;
        private int _progress;

        public FakeSetupProcedure()
        {
        }

        public async System.Threading.Tasks.Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            _progress = 0;
            // _progressDelayMs serves both as the step count and as the delay per step: 100 steps
            // of 100 ms take about ten seconds, reporting 0 through 99 but never 100.
            while (_progress != _progressDelayMs)
            {
                progress.Report(_progress);
                await System.Threading.Tasks.Task.Delay(_progressDelayMs);
                ++_progress;

                // IsKeyToggled reads the toggle state, not whether the key is held, so a toggled E
                // makes the check fire on the next step.
                if (Keyboard.IsKeyToggled(Key.E))
                {
                    var exceptions = new List<Exception>
                    {
                        new Core.SetupException(InternalErrorCode.Unknown, "Known error during installation."),
                        new Core.SetupException(InternalErrorCode.Unknown, "Second known error during installation."),
                    };

                    throw new AggregateException("Setup procedure failed.", exceptions);
                }

                if (Keyboard.IsKeyToggled(Key.A))
                {
                    // With A toggled, a plain exception with no InternalErrorCode is thrown
                    // instead.
                    throw new Exception("Unknown Error");
                }
            }

            // A normal finish still reports failure, so the error display can be exercised with
            // several codes at once.
            return new SetupResult(isSuccessful: false, needReboot: false, errors: new[]
            {
                InternalErrorCode.SetupProcedure_DriverInjectionFailed,
                InternalErrorCode.SetupProcedure_HsaInstallationFailed,
                InternalErrorCode.UefiManager_SetPrivilegeFailed
            });
        }
    }
}
