/*
 * Backs the licence step: the text shown, an acceptance flag that gates Next, and a Cancel that
 * exits with INSTALL_FAILURE. Next hands control to the router, which shows the progress step and
 * then the finish or error step once the setup task ends.
 */
using System;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// Shows the licence text; the setup starts only once the licence is accepted.
    /// </summary>
    public class LicenseViewModel : ViewModelBase, ISetupStepViewModel
    {
        private readonly ISetupModel _setupModel;
        private readonly ISetupConfig _config;
        private readonly IWizardRouter _router;
        private bool _isAccepted;

        public LicenseViewModel(string licenseText, ISetupModel setupModel, ISetupConfig config, IWizardRouter router, Action<WindowsError> close)
        {
            LicenseText = licenseText;
            _setupModel = setupModel;
            _config = config;
            _router = router;
            // The condition keeps Next disabled until IsAccepted is true.
            NextCommand = new RelayCommand(async () => await StartSetup(), () => IsAccepted);
            CancelCommand = new RelayCommand(() => close(WindowsError.INSTALL_FAILURE));
        }

        public string LicenseText { get; }

        public bool IsAccepted
        {
            get => _isAccepted;
            set
            {
                _isAccepted = value;
                OnPropertyChanged();
                // A bound button queries CanExecute again only on CanExecuteChanged, so without
                // this call it would keep its old enabled state.
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand NextCommand { get; }
        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// Like App's start in RaidSwitchResult mode: the progress step shows while the setup runs.
        /// </summary>
        private Task StartSetup()
        {
            // Reading ProgressViewModel here builds it on first use, so its ProgressChanged
            // handler is attached before RunSetup starts reporting.
            _router.MoveToStep(_router.ProgressViewModel);
            return _router.AfterSetup(_setupModel.RunSetup(_config));
        }
    }
}
