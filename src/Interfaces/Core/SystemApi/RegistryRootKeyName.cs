/*
 * The registry root that IRegistryApi uses; LocalMachine is its only member.
 */
namespace Interfaces.Core.SystemApi
{
    public enum RegistryRootKeyName
    {
        LocalMachine
    }
}
