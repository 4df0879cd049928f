/*
 * The modes that ISetupConfig.ConfiguredMode can set for a run.
 */
namespace Interfaces.Core
{
    public enum SetupMode
    {
        Default,
        Help,
        RaidComponents,
        AhciComponents,
        VmdComponents,
        RaidSwitch,
        RaidSwitchResult,
        ExtractDrivers
    }
}
