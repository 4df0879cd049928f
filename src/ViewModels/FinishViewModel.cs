using System;
using System.Collections.Generic;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// The last step: lists the warnings, and when a reboot is needed offers to restart now or
    /// later.
    /// </summary>
    public class FinishViewModel : ISetupStepViewModel
    {
        public FinishViewModel(bool needReboot, IEnumerable<string> warnings, Action restart, Action<WindowsError> close)
        {
            NeedReboot = needReboot;
            Warnings = warnings;
            var exitCode = needReboot ? WindowsError.SUCCESS_REBOOT_REQUIRED : WindowsError.SUCCESS;
            FinishCommand = new RelayCommand(() => close(exitCode));
            RestartCommand = new RelayCommand(() =>
            {
                restart();
                close(exitCode);
            });
        }

        public bool NeedReboot { get; }

        /// <summary>
        /// The keys of the warnings' DataTemplates.
        /// </summary>
        public IEnumerable<string> Warnings { get; }

        /// <summary>
        /// Closes the wizard; with a reboot needed, this is "restart later".
        /// </summary>
        public RelayCommand FinishCommand { get; }
        public RelayCommand RestartCommand { get; }
    }
}
