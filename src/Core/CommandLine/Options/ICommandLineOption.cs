using System.Collections.Generic;

namespace Core.CommandLine.Options
{
    public interface ICommandLineOption
    {
        string FullName { get; }

        /// <summary>
        /// Null when the option has no short name.
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// Only public options are printed by help.
        /// </summary>
        bool Public { get; }
        int ParamsNumber { get; }
        IEnumerable<string> ParamsNames { get; }
        string Description { get; }
    }
}
