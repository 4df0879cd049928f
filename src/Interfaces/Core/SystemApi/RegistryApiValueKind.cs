/*
 * The two value kinds that IRegistryApi.SetValue writes: string or DWord.
 */
namespace Interfaces.Core.SystemApi
{
    public enum RegistryApiValueKind
    {
        String,
        DWord
    }
}
