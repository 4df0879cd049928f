using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    /// <summary>
    /// The real file system.
    /// </summary>
    public class FileSystem : System.IO.Abstractions.FileSystem, IFileSystem
    {
    }
}
