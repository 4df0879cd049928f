using System.Collections.Generic;
using System.Linq;

namespace Interfaces.Core.Inf
{
    public interface IInfParser
    {
        /// <summary>
        /// Reads an INF file: its lines by section name (case-insensitive), each as its key and
        /// the comma-separated values after '='.
        /// </summary>
        ILookup<string, KeyValuePair<string, string[]>> Parse(string path);
    }
}
