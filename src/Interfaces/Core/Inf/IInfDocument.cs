using System.Collections.Generic;

namespace Interfaces.Core.Inf
{
    public interface IInfDocument
    {
        /// <summary>
        /// The INF file name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Full path of the INF file.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Full path of the catalog file that [Version] names.
        /// </summary>
        string CatFile { get; }

        /// <summary>
        /// Full paths of the files that [SourceDisksFiles] lists.
        /// </summary>
        IEnumerable<string> DriverFiles { get; }

        /// <summary>
        /// Hardware IDs of the devices that the models sections list.
        /// </summary>
        IEnumerable<string> HardwareIds { get; }
    }
}
