using Interfaces.SetupProcedures;
using Interfaces.ViewModels;

namespace ViewModels
{
    /// <summary>
    /// Shows the progress, in percent, of the setup run.
    /// </summary>
    public class ProgressViewModel : ViewModelBase, ISetupStepViewModel
    {
        private uint? _progress;

        public ProgressViewModel(ISetupModel setupModel)
        {
            setupModel.ProgressChanged += (sender, progress) => Progress = (uint)progress;
        }

        /// <summary>
        /// Null until the run first reports.
        /// </summary>
        public uint? Progress
        {
            get => _progress;
            private set
            {
                _progress = value;
                OnPropertyChanged();
            }
        }
    }
}
