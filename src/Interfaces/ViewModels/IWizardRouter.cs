using System;
using System.Threading.Tasks;
using Interfaces.SetupProcedures;

namespace Interfaces.ViewModels
{
    public interface IWizardRouter
    {
        ISetupStepViewModel WelcomeViewModel { get; }
        ISetupStepViewModel ProgressViewModel { get; }
        ISetupStepViewModel FinishViewModel { get; }

        void MoveToStep(ISetupStepViewModel step);
        void MoveToErrorStep(Exception exception);

        /// <summary>
        /// Awaits the run, then moves to the finish step, or to the error step on a failed result
        /// or an exception.
        /// </summary>
        Task AfterSetup(Task<ISetupResult> setup);
    }
}
