using System;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// The first step: goes on to the licence, or cancels the setup.
    /// </summary>
    public class WelcomeViewModel : ISetupStepViewModel
    {
        public WelcomeViewModel(Version kitVersion, Action next, Action<WindowsError> close)
        {
            KitVersion = kitVersion;
            NextCommand = new RelayCommand(next);
            CancelCommand = new RelayCommand(() => close(WindowsError.INSTALL_FAILURE));
        }

        public Version KitVersion { get; }
        public RelayCommand NextCommand { get; }
        public RelayCommand CancelCommand { get; }
    }
}
