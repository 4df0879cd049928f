using System;
using System.Collections.Generic;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// An option that writes its parameters to the Config through the given action.
    /// </summary>
    public class CommandLineOption : ICommandLineOption
    {
        private readonly Action<Config.Config, string[]> _apply;
        private readonly string[] _paramsNames;

        public CommandLineOption(string fullName, string shortName, bool isPublic, string description,
            Action<Config.Config, string[]> apply, params string[] paramsNames)
        {
            FullName = fullName;
            ShortName = shortName;
            Public = isPublic;
            Description = description;
            _apply = apply;
            _paramsNames = paramsNames;
        }

        public string FullName { get; }
        public string ShortName { get; }
        public bool Public { get; }
        public int ParamsNumber => _paramsNames.Length;
        public IEnumerable<string> ParamsNames => _paramsNames;
        public string Description { get; }

        /// <summary>
        /// Sets the option on the config; values holds ParamsNumber parameters.
        /// </summary>
        public void Apply(Config.Config config, string[] values)
        {
            _apply(config, values);
        }
    }
}
