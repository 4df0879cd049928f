using Interfaces.Core.SystemApi;

namespace Interfaces.ViewModels
{
    public interface IMainViewModel
    {
        bool IsLoadingPanelOpened { get; set; }
        ISetupStepViewModel CurrentStep { get; }

        void SwitchStep(ISetupStepViewModel step);

        /// <summary>
        /// Ends the program with the given exit code.
        /// </summary>
        void InvokeApplicationClose(WindowsError errorCode);
    }
}
