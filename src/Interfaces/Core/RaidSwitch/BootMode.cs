/*
 * The two boot modes that IRaidSwitch.SetBootMode takes: normal or safe.
 */
namespace Interfaces.Core.RaidSwitch
{
    public enum BootMode
    {
        Normal,
        Safe
    }
}
