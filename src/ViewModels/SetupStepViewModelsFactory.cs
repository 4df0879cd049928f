/*
 * Creates each wizard step's view model from the services it needs, passing on the router, config
 * and close callbacks that the caller supplies. Services are held as Lazy, so the licence loader,
 * the setup model, the restart API and the error handler are built only when a step that uses them
 * is created. WizardRouter calls these methods and keeps the steps it reuses.
 */
using System;
using System.Collections.Generic;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// Builds the step view models; each Lazy service is resolved only when a step needs it.
    /// </summary>
    public class SetupStepViewModelsFactory : ISetupStepViewModelsFactory
    {
        private readonly Lazy<ISetupModel> _setupModel;
        private readonly Lazy<ILicenseLoader> _licenseLoader;
        private readonly Lazy<ISystemRestartApi> _systemRestartApi;
        private readonly Version _kitVersion;
        private readonly Lazy<IErrorCodesHandler> _errorCodesHandler;

        /// <summary>
        /// No step uses the platform configuration, the legacy uninstallers or the logger: the
        /// setup procedures do their work.
        /// </summary>
        public SetupStepViewModelsFactory(Lazy<ISetupModel> setupModel, Lazy<ILicenseLoader> licenseLoader,
            Lazy<ISystemRestartApi> systemRestartApi, Lazy<IPlatformConfiguration> platformConfiguration,
            Lazy<ILegacyUninstaller> legacyOptaneUninstaller, Lazy<ILegacyUninstaller> legacyRstUninstaller,
            ILogger logger, Version kitVersion, Lazy<IErrorCodesHandler> errorCodesHandler)
        {
            _setupModel = setupModel;
            _licenseLoader = licenseLoader;
            _systemRestartApi = systemRestartApi;
            _kitVersion = kitVersion;
            _errorCodesHandler = errorCodesHandler;
        }

        public ISetupStepViewModel CreateWelcomeViewModel(Action next, Action<WindowsError> close)
        {
            return new WelcomeViewModel(_kitVersion, next, close);
        }

        public ISetupStepViewModel CreateLicenseViewModel(IWizardRouter router, ISetupConfig config, Action<WindowsError> close)
        {
            // LicenseText is only read here, not loaded: LoadLicenseAsync must have finished
            // before this step is made, or the view gets null text.
            return new LicenseViewModel(_licenseLoader.Value.LicenseText, _setupModel.Value, config, router, close);
        }

        public ISetupStepViewModel CreateProgressViewModel()
        {
            // The progress and licence steps get the same ISetupModel from the Lazy, so progress
            // from the run that the licence step starts reaches this view model.
            return new ProgressViewModel(_setupModel.Value);
        }

        public ISetupStepViewModel CreateFinishViewModel(bool needReboot, IEnumerable<InternalErrorCode> errors, Action<WindowsError> close)
        {
            // The handler turns the result's error codes into the warning template keys; the
            // restart sits in a lambda, so the restart API is resolved only if the user picks
            // Restart.
            return new FinishViewModel(needReboot, _errorCodesHandler.Value.GetFilteredWarningsDataTemplates(errors),
                () => _systemRestartApi.Value.Restart(), close);
        }

        public ISetupStepViewModel CreateErrorViewModel(string message, Action<WindowsError> close)
        {
            return new ErrorViewModel(message, close);
        }
    }
}
