namespace Interfaces.Core.Driver
{
    public interface IDriverBundle
    {
        string Name { get; }

        /// <summary>
        /// Folder that the bundle is extracted to.
        /// </summary>
        string Path { get; }

        bool IsExtracted { get; }
    }
}
