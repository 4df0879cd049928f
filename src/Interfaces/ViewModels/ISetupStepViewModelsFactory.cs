namespace Interfaces.ViewModels
{
    public interface ISetupStepViewModelsFactory
    {
    }
}
