/*
 * Drives the wizard's navigation: steps are built lazily through the factory and cached, and every
 * move goes through the switchStep callback. The licence step calls back into MoveToStep and
 * AfterSetup. AfterSetup awaits the setup task and chooses the finish step for a successful
 * result, or otherwise an error step with a user-friendly message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// Moves the wizard between its steps: welcome, licence, progress, then finish or error. Each
    /// step is built on first use.
    /// </summary>
    public class WizardRouter : IWizardRouter
    {
        private readonly ISetupStepViewModelsFactory _factory;
        private readonly ISetupConfig _setupConfig;
        private readonly IErrorCodesHandler _errorCodesHandler;
        private readonly Action<ISetupStepViewModel> _switchStep;
        private readonly Action<WindowsError> _close;
        private ISetupStepViewModel _welcome;
        private ISetupStepViewModel _license;
        private ISetupStepViewModel _progress;
        private ISetupStepViewModel _finish;

        public WizardRouter(ISetupStepViewModelsFactory factory, ISetupConfig setupConfig, IErrorCodesHandler errorCodesHandler,
            Action<ISetupStepViewModel> switchStep, Action<WindowsError> close)
        {
            _factory = factory;
            _setupConfig = setupConfig;
            _errorCodesHandler = errorCodesHandler;
            _switchStep = switchStep;
            _close = close;
        }

        /// <summary>
        /// Next on the welcome step moves to the licence step, creating it on that first click.
        /// </summary>
        public ISetupStepViewModel WelcomeViewModel => _welcome ??= _factory.CreateWelcomeViewModel(() => MoveToStep(LicenseViewModel), _close);

        public ISetupStepViewModel ProgressViewModel => _progress ??= _factory.CreateProgressViewModel();

        /// <summary>
        /// Read before any run only when a reboot is already pending (App.OpenWizard), so that
        /// step asks for a restart; AfterSetup replaces it with the step of the result.
        /// </summary>
        public ISetupStepViewModel FinishViewModel => _finish ??= _factory.CreateFinishViewModel(true, Enumerable.Empty<InternalErrorCode>(), _close);

        /// <summary>
        /// Only the welcome step's Next reaches this step; the router passes itself so the licence
        /// step can show progress and await the run.
        /// </summary>
        private ISetupStepViewModel LicenseViewModel => _license ??= _factory.CreateLicenseViewModel(this, _setupConfig, _close);

        public void MoveToStep(ISetupStepViewModel step)
        {
            _switchStep(step);
        }

        public void MoveToErrorStep(Exception exception)
        {
            MoveToErrorStep(_errorCodesHandler.GetUserFriendlyMessage(exception));
        }

        public async Task AfterSetup(Task<ISetupResult> setup)
        {
            try
            {
                // An exception from the setup task surfaces at this await and is handled by the
                // catch below.
                var result = await setup;
                if (result.IsSuccessful)
                {
                    // The cached finish step is replaced, so a later read of FinishViewModel
                    // returns this result's step rather than the reboot-pending one.
                    _finish = _factory.CreateFinishViewModel(result.NeedReboot, result.Errors, _close);
                    MoveToStep(_finish);
                }
                else
                {
                    // Only the first fatal error is shown; if the handler returns none, First
                    // throws and the catch shows the message for that exception instead.
                    var firstFatalError = _errorCodesHandler.GetFatalErrors(result.Errors).First();
                    MoveToErrorStep(_errorCodesHandler.GetUserFriendlyMessage(firstFatalError));
                }
            }
            catch (Exception exception)
            {
                MoveToErrorStep(exception);
            }
        }

        private void MoveToErrorStep(string message)
        {
            // Error steps are never cached; each failure gets a new one.
            MoveToStep(_factory.CreateErrorViewModel(message, _close));
        }
    }
}
