/*
 * A procedure with HSA and pinning switches and the native launcher path.
 */
namespace Interfaces.SetupProcedures
{
    public interface IRaidSwitchSetupProcedure : ISetupProcedure
    {
        bool WillInstallHsa { get; set; }
        bool WillInstallPinning { get; set; }
        string NativeLauncherPath { get; set; }
    }
}
