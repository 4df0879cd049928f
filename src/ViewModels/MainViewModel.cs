using System;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// The main window: the current step, the loading panel, and the close that ends the program.
    /// </summary>
    public class MainViewModel : ViewModelBase, IMainViewModel
    {
        private readonly Action<WindowsError> _closeAction;
        private bool _isLoadingPanelOpened = true;
        private ISetupStepViewModel _currentStep;

        public MainViewModel(Action<WindowsError> closeAction)
        {
            _closeAction = closeAction;
        }

        /// <summary>
        /// Open at start, like MainView's own default, until App has chosen the first step.
        /// </summary>
        public bool IsLoadingPanelOpened
        {
            get => _isLoadingPanelOpened;
            set
            {
                _isLoadingPanelOpened = value;
                OnPropertyChanged();
            }
        }

        public ISetupStepViewModel CurrentStep
        {
            get => _currentStep;
            private set
            {
                _currentStep = value;
                OnPropertyChanged();
            }
        }

        public void SwitchStep(ISetupStepViewModel step)
        {
            CurrentStep = step;
        }

        public void InvokeApplicationClose(WindowsError errorCode)
        {
            _closeAction(errorCode);
        }
    }
}
