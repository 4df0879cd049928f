using System;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;

namespace ViewModels
{
    public class MainViewModel : IMainViewModel
    {
        public MainViewModel(Action<WindowsError> closeAction)
        {
        }

        public bool IsLoadingPanelOpened
        {
            get => throw new NotImplementedException("issue 8");
            set => throw new NotImplementedException("issue 8");
        }

        public ISetupStepViewModel CurrentStep => throw new NotImplementedException("issue 8");

        public void SwitchStep(ISetupStepViewModel step) => throw new NotImplementedException("issue 8");

        public void InvokeApplicationClose(WindowsError errorCode) => throw new NotImplementedException("issue 8");
    }
}
