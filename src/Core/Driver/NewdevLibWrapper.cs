using Interfaces.Core.Driver;

namespace Core.Driver
{
    public class NewdevLibWrapper : INativeDriverInstaller
    {
    }
}
