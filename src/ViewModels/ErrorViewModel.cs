using System;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// Shows why the setup failed; closing ends the program with the failure code.
    /// </summary>
    public class ErrorViewModel : ISetupStepViewModel
    {
        public ErrorViewModel(string message, Action<WindowsError> close)
        {
            Message = message;
            CloseCommand = new RelayCommand(() => close(WindowsError.INSTALL_FAILURE));
        }

        public string Message { get; }
        public RelayCommand CloseCommand { get; }
    }
}
