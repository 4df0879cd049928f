/*
 * A setup procedure with switches for installing HSA and pinning.
 */
namespace Interfaces.SetupProcedures
{
    public interface IBaseSetupProcedure : ISetupProcedure
    {
        bool WillInstallHsa { get; set; }
        bool WillInstallPinning { get; set; }
    }
}
