using System;
using System.Collections.Generic;
using Interfaces.Core;
using Interfaces.Core.SystemApi;

namespace Interfaces.ViewModels
{
    /// <summary>
    /// Builds the wizard's steps; each step resolves its services only when it is built.
    /// </summary>
    public interface ISetupStepViewModelsFactory
    {
        ISetupStepViewModel CreateWelcomeViewModel(Action next, Action<WindowsError> close);

        /// <summary>
        /// Accepting the licence moves the router to the progress step and runs the setup with
        /// the config.
        /// </summary>
        ISetupStepViewModel CreateLicenseViewModel(IWizardRouter router, ISetupConfig config, Action<WindowsError> close);

        ISetupStepViewModel CreateProgressViewModel();

        /// <summary>
        /// Lists the warnings among the errors that have a message for the user.
        /// </summary>
        ISetupStepViewModel CreateFinishViewModel(bool needReboot, IEnumerable<InternalErrorCode> errors, Action<WindowsError> close);

        ISetupStepViewModel CreateErrorViewModel(string message, Action<WindowsError> close);
    }
}
