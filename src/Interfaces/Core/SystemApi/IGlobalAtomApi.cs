namespace Interfaces.Core.SystemApi
{
    public interface IGlobalAtomApi
    {
    }
}
