namespace Interfaces.ViewModels
{
    /// <summary>
    /// One step of the wizard.
    /// </summary>
    public interface ISetupStepViewModel
    {
    }
}
