/*
 * Walks the setup wizard through WizardRouter and MainViewModel with a fake setup model, licence
 * loader and restart API, and checks which view model becomes current and which exit codes reach
 * the close callback. MainViewModel's close action appends to _closed, so each test asserts the
 * exact list, which also shows the wizard closed exactly once. Error steps are checked through one
 * helper that expects a given message and an INSTALL_FAILURE close. One test instead reads the
 * real embedded licence and splash resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.EmbeddedResources;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Localization.Languages;
using SetupRST.Core;
using SetupRST.SetupProcedures;
using SetupRST.Tools;
using ViewModels;
using Xunit;

namespace SetupRST.Tests
{
    public class WizardTests
    {
        private readonly FakeSetupModel _model = new FakeSetupModel();
        private readonly FakeRestartApi _restartApi = new FakeRestartApi();
        private readonly SetupConfig _config = new SetupConfig();
        private readonly List<WindowsError> _closed = new List<WindowsError>();
        private readonly MainViewModel _main;
        private readonly WizardRouter _router;

        public WizardTests()
        {
            // One handler is shared by the factory and the router, so both map error codes the
            // same way.
            var errorCodesHandler = new Lazy<IErrorCodesHandler>(() => new ErrorCodesHandler());
            // The fakes are passed through Lazy wrappers, so each is created only when a step view
            // model first asks for it.
            var factory = new SetupStepViewModelsFactory(new Lazy<ISetupModel>(() => _model),
                new Lazy<ILicenseLoader>(() => new FakeLicenseLoader()), new Lazy<ISystemRestartApi>(() => _restartApi),
                new Lazy<IPlatformConfiguration>(() => new FakePlatformConfiguration()), new Lazy<ILegacyUninstaller>(() => null),
                new Lazy<ILegacyUninstaller>(() => null), new MemoryLogger(), new Version(1, 2), errorCodesHandler);
            // The close callback only records each exit code it is given.
            _main = new MainViewModel(_closed.Add);
            // SwitchStep and InvokeApplicationClose let the router change the current step and
            // close the wizard through the main view model.
            _router = new WizardRouter(factory, _config, errorCodesHandler.Value, _main.SwitchStep, _main.InvokeApplicationClose);
        }

        [Fact]
        public void WizardRunsSetupAfterLicenceAndRestartsWithRebootCode()
        {
            // A successful result that needs a reboot and carries two error codes; only the HSA
            // code is expected to surface as a warning.
            _model.Result = new SetupResult(true, true, InternalErrorCode.SetupProcedure_HsaInstallationFailed,
                InternalErrorCode.SetupProcedure_MupComponentRegistrySettingFailed);
            // Runs inside RunSetup, showing the progress step is already current when setup
            // starts.
            _model.OnRun = () => Assert.IsType<ProgressViewModel>(_main.CurrentStep);

            _router.MoveToStep(_router.WelcomeViewModel);
            ((WelcomeViewModel)_main.CurrentStep).NextCommand.Execute(null);
            var license = Assert.IsType<LicenseViewModel>(_main.CurrentStep);
            Assert.Equal("licence", license.LicenseText);
            // Next stays disabled until the licence is accepted.
            Assert.False(license.NextCommand.CanExecute(null));
            license.IsAccepted = true;
            license.NextCommand.Execute(null);

            // The fake returns completed tasks, so the whole run has finished by the time Execute
            // returns, and the router must pass its own config instance.
            Assert.Same(_config, _model.Config);
            // 42 is the value the fake raises through ProgressChanged.
            Assert.Equal(42u, ((ProgressViewModel)_router.ProgressViewModel).Progress);
            var finish = Assert.IsType<FinishViewModel>(_main.CurrentStep);
            Assert.Equal(new List<string> { "WARNING_HSA_INSTALLATION" }, finish.Warnings.ToList());
            finish.RestartCommand.Execute(null);
            Assert.Equal(1, _restartApi.Restarts);
            // Restart triggers exactly one restart and one close with the reboot-required code.
            Assert.Equal(new List<WindowsError> { WindowsError.SUCCESS_REBOOT_REQUIRED }, _closed);
        }

        [Theory]
        [InlineData(false, WindowsError.SUCCESS)]
        [InlineData(true, WindowsError.SUCCESS_REBOOT_REQUIRED)]
        public async Task FinishClosesWithCodeOfReboot(bool needReboot, WindowsError expected)
        {
            // AfterSetup takes the setup task itself, so both results and faults go through it.
            await _router.AfterSetup(Task.FromResult<ISetupResult>(new SetupResult(true, needReboot)));

            ((FinishViewModel)_main.CurrentStep).FinishCommand.Execute(null);

            Assert.Equal(new List<WindowsError> { expected }, _closed);
        }

        [Fact]
        public void PendingRebootFinishAsksForRestart()
        {
            // Reaching Finish without any setup result still closes with the reboot-required code.
            _router.MoveToStep(_router.FinishViewModel);

            ((FinishViewModel)_main.CurrentStep).FinishCommand.Execute(null);

            Assert.Equal(new List<WindowsError> { WindowsError.SUCCESS_REBOOT_REQUIRED }, _closed);
        }

        [Fact]
        public async Task FailedResultShowsFirstFatalCode()
        {
            // DriverInjectionFailed is listed first, yet the expected message is the one for
            // installation failure.
            await _router.AfterSetup(Task.FromResult<ISetupResult>(new SetupResult(false, false,
                InternalErrorCode.SetupProcedure_DriverInjectionFailed, InternalErrorCode.Setup_InstallationFailed,
                InternalErrorCode.DriverInstaller_DriverInstallFailed)));

            AssertErrorStepClosesWithFailure(Resources.ERROR_INSTALLATION_FAILED);
        }

        [Fact]
        public async Task FailedRunShowsItsException()
        {
            // A faulted task shows the message mapped from the exception's own error code.
            await _router.AfterSetup(Task.FromException<ISetupResult>(new SetupException(InternalErrorCode.RaidSwitch_BiosNotSupported, "bios")));

            AssertErrorStepClosesWithFailure(Resources.ERROR_BIOS_NOT_SUPPORTED);
        }

        [Fact]
        public void MoveToErrorStepShowsExceptionMessage()
        {
            _router.MoveToErrorStep(new SetupException(InternalErrorCode.Setup_OsNotSupported, "os"));

            AssertErrorStepClosesWithFailure(Resources.ERROR_OS_NOT_SUPPORTED);
        }

        [Fact]
        public async Task StartFindsLicenceAndSplashInExe()
        {
            // Uses the real extractor, so the licence text must come from the embedded resources,
            // not from a fake.
            var loader = new LicenseLoader(new EmbeddedResourceExtractor(new MemoryLogger()));

            await loader.LoadLicenseAsync();

            Assert.False(string.IsNullOrWhiteSpace(loader.LicenseText));
            // The splash image must be an embedded resource of the assembly that holds
            // ErrorCodesHandler.
            Assert.NotNull(typeof(ErrorCodesHandler).Assembly.GetManifestResourceStream("SetupRST.splash.png"));
        }

        private void AssertErrorStepClosesWithFailure(string message)
        {
            var error = Assert.IsType<ErrorViewModel>(_main.CurrentStep);
            Assert.Equal(message, error.Message);
            error.CloseCommand.Execute(null);
            // Exactly one close, with INSTALL_FAILURE.
            Assert.Equal(new List<WindowsError> { WindowsError.INSTALL_FAILURE }, _closed);
        }

        private class FakeSetupModel : ISetupModel
        {
            public ISetupResult Result { get; set; }
            public ISetupConfig Config { get; private set; }
            public Action OnRun { get; set; } = () => { };

            public event EventHandler<int> ProgressChanged;

            /// <summary>
            /// Always reports the minimum version condition as met.
            /// </summary>
            public Task<bool> IsMinimalVersionConditionMet(ISetupConfig config) => Task.FromResult(true);

            /// <summary>
            /// Keeps the config so tests can check the same instance arrived, calls OnRun before
            /// raising progress 42, and returns Result as an already completed task.
            /// </summary>
            public Task<ISetupResult> RunSetup(ISetupConfig config)
            {
                Config = config;
                OnRun();
                ProgressChanged?.Invoke(this, 42);
                return Task.FromResult(Result);
            }
        }

        private class FakeLicenseLoader : ILicenseLoader
        {
            public string LicenseText => "licence";

            public Task LoadLicenseAsync() => Task.CompletedTask;
        }

        private class FakeRestartApi : ISystemRestartApi
        {
            public int Restarts { get; private set; }

            /// <summary>
            /// Counts calls so a test can assert exactly one restart.
            /// </summary>
            public void Restart() => Restarts++;
        }
    }
}
