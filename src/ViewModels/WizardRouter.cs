using System;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;

namespace ViewModels
{
    public class WizardRouter : IWizardRouter
    {
        public WizardRouter(ISetupStepViewModelsFactory factory, ISetupConfig setupConfig, IErrorCodesHandler errorCodesHandler,
            Action<ISetupStepViewModel> switchStep, Action<WindowsError> close)
        {
        }

        public ISetupStepViewModel WelcomeViewModel => throw new NotImplementedException("issue 8");
        public ISetupStepViewModel ProgressViewModel => throw new NotImplementedException("issue 8");
        public ISetupStepViewModel FinishViewModel => throw new NotImplementedException("issue 8");

        public void MoveToStep(ISetupStepViewModel step) => throw new NotImplementedException("issue 8");
        public void MoveToErrorStep(Exception exception) => throw new NotImplementedException("issue 8");
        public Task AfterSetup(Task<ISetupResult> setup) => throw new NotImplementedException("issue 8");
    }
}
