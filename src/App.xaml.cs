/*
 * Drives setup once the command line has been parsed. On startup it builds the dependency
 * repository, loads driver bundles and INF data, and logs platform details. It then either runs
 * setup without a window in silent mode or opens the wizard window. The process exit code is kept
 * in _errorCode: outcomes and the repository's exit callback overwrite it, and OnExit copies it
 * out. Exceptions become either a message box or a console message, followed by a shutdown with a
 * mapped Windows error code.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Core.CommandLine;
using Core.CommandLine.Options;
using Core;
using Core.Config;
using Interfaces;
using Interfaces.Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.Hardware;
using Interfaces.Logging;
using Interfaces.ViewModels;
using Interfaces.SetupProcedures;
using SetupRST.DependencyInjection;
using SetupRST.Main;
using SetupRST.Tools;
using SetupRST.Core;
using System.Linq;

namespace SetupRST
{
    public partial class App : Application
    {
        private Config _config;
        private ILogger _logger;
        private IFileSystem _fileSystem;
        private ISetupDependeciesRepository _setupDependeciesRepository;
        /// <summary>
        /// Starts as INSTALL_FAILURE, so any shutdown path that never sets a code reports failure.
        /// Each SetErrorCode call overwrites it, and the last value before OnExit wins.
        /// </summary>
        private WindowsError _errorCode = WindowsError.INSTALL_FAILURE;

        public App(ILogger logger, IFileSystem filesystem, Config config)
        {
            _logger = logger;
            _config = config;
            _fileSystem = filesystem;

            // Routes any exception left uncaught on the UI dispatcher through HandleException,
            // which prompts and shuts down with a failure code.
            Current.DispatcherUnhandledException += OnUnhandledException;
        }

        /// <summary>
        /// This is an async void event handler, so nothing awaits it. Every failure must therefore
        /// be caught by the try/catch inside it and turned into an exit code here.
        /// </summary>
        public async void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {

                // Lets repository components end the run themselves: the callback records their
                // exit reason as the exit code and shuts the application down.
                _setupDependeciesRepository = new SetupDependenciesRepository(_logger, _fileSystem, _config, (exitReason) =>
                {
                    SetErrorCode(exitReason);
                    Current.Shutdown();
                });

                // Installer data and platform logging are skipped on an unsupported OS. Silent
                // mode then throws just below, and the wizard shows its error step instead.
                if (Program.IsOsSupported())
                {
                    InitializeInstallerData(_setupDependeciesRepository);
                    // Hardware enumeration is skipped for help, driver extraction and RAID switch
                    // result modes.
                    if (_config.SetupMode != SetupMode.Help && _config.SetupMode != SetupMode.ExtractDrivers && _config.SetupMode != SetupMode.RaidSwitchResult)
                    {
                        await LogPlatformInfo(_setupDependeciesRepository.HardwareChecker);
                    }
                }

                if (_config.SilentMode)
                {
                    if (!Program.IsOsSupported())
                    {
                        _logger.Error("Not supported version of Windows detected (Windows 10 required). Shutting down.");
                        throw new SetupException(InternalErrorCode.Setup_OsNotSupported, "This software requires Windows 10.");
                    }

                    // With a reboot already pending, setup is not run and the exit code is
                    // SUCCESS_REBOOT_REQUIRED.
                    if (_setupDependeciesRepository.RebootPendingApi.IsRebootPending)
                    {
                        SetErrorCode(WindowsError.SUCCESS_REBOOT_REQUIRED);
                        Shutdown();
                        return;
                    }

                    var setupModel = _setupDependeciesRepository.SetupModel;
                    // Setup runs only when the version check passes. Otherwise the downgrade
                    // exception thrown below is caught by this method and mapped to
                    // INSTALL_FAILURE, since its code falls to the default mapping.
                    if (await setupModel.IsMinimalVersionConditionMet(_setupDependeciesRepository.SetupConfig))
                    {
                        var result = await setupModel.RunSetup(_setupDependeciesRepository.SetupConfig);
                        if (result.IsSuccessful)
                        {
                            if (result.NeedReboot)
                            {
                                SetErrorCode(WindowsError.SUCCESS_REBOOT_REQUIRED);
                            }
                            else
                            {
                                SetErrorCode(WindowsError.SUCCESS);
                            }
                        }
                        else
                        {
                            // Only prints the first fatal error to the console; this branch does
                            // not change _errorCode.
                            HandleSetupResult(result);
                        }
                    }
                    else
                    {
                        _logger.Error("Downgrade to this version of RST is not possible due to incompatible newer software is already installed.");
                        throw new SetupException(InternalErrorCode.Setup_DowngradeNotAllowed, "Downgrade to this version of RST is not possible due to incompatible newer software is already installed.");
                    }
                    // Silent mode always ends here, so the wizard is never opened.
                    Shutdown();
                    return;
                }

                await TryOpenWizard(_setupDependeciesRepository);
            }
            catch (SetupException setupException)
            {
                // The silent flag decides the channel: silent runs print to the console,
                // interactive runs get a message box. The SetupException overload is chosen so the
                // exit code is mapped from its internal code.
                HandleException(setupException, !_config.SilentMode);
            }
            catch (Exception ex)
            {
                HandleException(ex, !_config.SilentMode);
            }
        }

        /// <summary>
        /// Order matters: the INF repository loads from the driver repository, so bundles must be
        /// loaded first; platform detection comes last.
        /// </summary>
        private void InitializeInstallerData(ISetupDependeciesRepository setupDependeciesRepository)
        {
            var dataDirectory = setupDependeciesRepository.SetupDataDirectory;
            var driverRepo = setupDependeciesRepository.DriverRepository;
            var infRepo = setupDependeciesRepository.InfRepository;
            var platformConfig = setupDependeciesRepository.PlatformConfiguration;
            driverRepo.LoadBundles(dataDirectory);
            infRepo.Load(driverRepo);
            platformConfig.DetectPlatformConfiguration();
        }

        /// <summary>
        /// Failures inside the wizard are always shown in a message box, since only non-silent runs
        /// reach this point.
        /// </summary>
        private async Task TryOpenWizard(ISetupDependeciesRepository setupDependeciesRepository)
        {
            try
            {
                await OpenWizard(setupDependeciesRepository);
            }
            catch (SetupException setupException)
            {
                HandleException(setupException, true);
            }
            catch (Exception ex)
            {
                HandleException(ex, true);
            }

        }

        private async Task OpenWizard(ISetupDependeciesRepository setupDependeciesRepository)
        {
            IMainViewModel mainViewModel = setupDependeciesRepository.MainViewModel;
            IWizardRouter router = setupDependeciesRepository.Router;

            // The license text is loaded before the window appears; the window is shown before the
            // checks so they can report inside it.
            await setupDependeciesRepository.LicenseLoader.LoadLicenseAsync();
            var mainView = new MainView
            {
                DataContext = setupDependeciesRepository.MainViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            mainView.Show();

            if (!Program.IsOsSupported())
            {
                mainViewModel.IsLoadingPanelOpened = false;
                router.MoveToErrorStep(new SetupException(InternalErrorCode.Setup_OsNotSupported, "OS not supported"));
                return;
            }

            if (setupDependeciesRepository.RebootPendingApi.IsRebootPending)
            {
                // A pending reboot jumps straight to the finish step and skips the version and
                // platform checks.
                router.MoveToStep(router.FinishViewModel);
                mainViewModel.IsLoadingPanelOpened = false;
                return;
            }

            var config = setupDependeciesRepository.SetupConfig;

            // Only RaidSwitchResult starts on the progress step. Every other mode, including
            // values not listed, starts on the welcome step.
            switch (setupDependeciesRepository.SetupConfig.ConfiguredMode)
            {
                case SetupMode.RaidSwitchResult:
                {
                    router.MoveToStep(router.ProgressViewModel);
                    break;
                }
                case SetupMode.Help:
                case SetupMode.RaidSwitch:
                case SetupMode.RaidComponents:
                case SetupMode.VmdComponents:
                case SetupMode.ExtractDrivers:
                case SetupMode.Default:
                default:
                {
                    router.MoveToStep(router.WelcomeViewModel);
                    break;
                }
            }

            var setupModel = _setupDependeciesRepository.SetupModel;
            // Both checks run after the starting step is chosen, so a failure replaces it with the
            // error step. If both fail, the platform error is applied last.
            var isVersionAllowed = await setupModel.IsMinimalVersionConditionMet(config);
            if (!isVersionAllowed)
            {
                _logger.Error("Downgrade to this version of RST is not possible due to incompatible newer software is already installed.");
                router.MoveToErrorStep(new SetupException(InternalErrorCode.Setup_DowngradeNotAllowed, "Downgrade to this version of RST is not possible due to incompatible newer software is already installed."));
            }

            if (!setupDependeciesRepository.PlatformConfiguration.IsPlatformSupported)
            {
                router.MoveToErrorStep(new SetupException(InternalErrorCode.Setup_PlatformNotSupported, "Platform not supported"));
            }


            mainViewModel.IsLoadingPanelOpened = false;

            // Runs only after the loading panel closes, so progress is visible while the setup
            // runs, and only when neither check above moved to the error step.
            if (config.ConfiguredMode == SetupMode.RaidSwitchResult && isVersionAllowed
                && setupDependeciesRepository.PlatformConfiguration.IsPlatformSupported)
            {
                // The setup task is handed to the router, and OpenWizard finishes only when
                // AfterSetup does.
                await router.AfterSetup(setupModel.RunSetup(config));
            }
        }

        public void SetErrorCode(WindowsError errorCode)
        {
            _errorCode = errorCode;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null-conditional because startup may have failed before the repository was created.
            _setupDependeciesRepository?.Dispose();
            // Whatever code was last set becomes the value returned by app.Run, for example
            // SUCCESS_REBOOT_REQUIRED after a silent install that needs a restart.
            e.ApplicationExitCode = (int)_errorCode;
            _logger?.Info($"Exit with error code: {_errorCode}({(int)_errorCode})");
        }

        /// <summary>
        /// Wizard, missing-package and parser errors map to INVALID_COMMAND_LINE, and
        /// platform-not-supported maps to INSTALL_PLATFORM_UNSUPPORTED. Every other code, such as
        /// OS-not-supported or downgrade, maps to INSTALL_FAILURE.
        /// </summary>
        private WindowsError MapInternalToWindowsErrorCode(InternalErrorCode code)
        {
            switch (code)
            {
                case InternalErrorCode.Setup_WizardError:
                case InternalErrorCode.Setup_NoAdditionalPackage:
                case InternalErrorCode.Setup_CommandLineParserError:
                    {
                        return WindowsError.INVALID_COMMAND_LINE;
                    }
                case InternalErrorCode.Setup_PlatformNotSupported:
                    {
                        return WindowsError.INSTALL_PLATFORM_UNSUPPORTED;
                    }
                default:
                    {
                        return WindowsError.INSTALL_FAILURE;
                    }
            }
        }

        private async Task LogPlatformInfo(IHardwareChecker hardwareChecker)
        {
            _logger.Info($"OS: {Environment.OSVersion}");
            _logger.Info($"CLR: {Environment.Version}");

            if (hardwareChecker.IsNotNull())
            {
                var allDevices = await hardwareChecker.GetDevicesAsync();

                _logger.Info(string.Join(" | ", allDevices));

                // Keeps only device IDs that begin with the fixed PCI vendor prefix, compared
                // case-sensitively, and logs them one per line.
                var intelDevices = allDevices.Select(d => d.DeviceId).Where(id => id.StartsWith(@"PCI\VEN_8086"));
                _logger.Info($"Intel devices: {Environment.NewLine}{string.Join(Environment.NewLine, intelDevices)}");
            }
        }

        /// <summary>
        /// For exceptions other than SetupException, the HResult is shown and the exit code is
        /// always INSTALL_FAILURE.
        /// </summary>
        private void HandleException(Exception ex, bool shouldPrompt = false)
        {
            _logger?.Error(ex);

            if (shouldPrompt)
            {
                Program.HandleFatalExceptionWithPrompt(ex.HResult);
            }
            else
            {
                Program.HandleExceptionToConsole(ex.HResult);
            }

            SetErrorAndShoutdown(WindowsError.INSTALL_FAILURE);
        }

        /// <summary>
        /// Unlike the general overload, this shows the numeric internal error code rather than the
        /// HResult, and maps that code to the exit code.
        /// </summary>
        private void HandleException(SetupException ex, bool shouldPrompt = false)
        {
            _logger?.Error(ex);

            var exitErrorCode = MapInternalToWindowsErrorCode(ex.InternalErrorCode);

            if (shouldPrompt)
            {
                Program.HandleFatalExceptionWithPrompt((int)ex.InternalErrorCode);
            }
            else
            {
                Program.HandleExceptionToConsole((int)ex.InternalErrorCode);
            }

            SetErrorAndShoutdown(exitErrorCode);
        }

        private void SetErrorAndShoutdown(WindowsError exitErrorCode)
        {
            SetErrorCode(exitErrorCode);
            Shutdown();
        }

        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception, true);
            // Handled, so WPF does not rethrow it and Shutdown ends the run with the failure code.
            e.Handled = true;
        }

        /// <summary>
        /// Warnings are removed and the first remaining fatal code is printed. For example, errors
        /// [warning W, F1, F2] print F1. With no fatal codes, First throws and the catch prints 0
        /// instead.
        /// </summary>
        private void HandleSetupResult(ISetupResult result)
        {
            var fatalErrors = _setupDependeciesRepository.ErrorCodesHandler.GetFatalErrors(result.Errors);

            try
            {
                Program.HandleExceptionToConsole((int) fatalErrors.First());
            }
            catch
            {
                Program.HandleExceptionToConsole(0);
            }
        }
    }
}
