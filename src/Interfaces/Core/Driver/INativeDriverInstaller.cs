namespace Interfaces.Core.Driver
{
    public interface INativeDriverInstaller
    {
    }
}
