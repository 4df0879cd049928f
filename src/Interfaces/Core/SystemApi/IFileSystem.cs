namespace Interfaces.Core.SystemApi
{
    /// <summary>
    /// File access of the whole program, on System.IO.Abstractions.
    /// </summary>
    public interface IFileSystem : System.IO.Abstractions.IFileSystem
    {
    }
}
