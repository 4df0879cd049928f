using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core.Inf;

namespace Core.Inf
{
    /// <summary>
    /// One INF file, parsed on first use so that a document of a bundle that is not extracted
    /// can still be named.
    /// </summary>
    public class InfDocument : IInfDocument
    {
        private readonly Lazy<ILookup<string, KeyValuePair<string, string[]>>> _sections;

        public InfDocument(string path)
        {
            Path = path;
            _sections = new Lazy<ILookup<string, KeyValuePair<string, string[]>>>(() => Parser.Parse(path));
        }

        /// <summary>
        /// The parser of the repository that serves the document; it reads the file on first use.
        /// </summary>
        public IInfParser Parser { get; set; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public string CatFile => InFolder(_sections.Value["Version"]
            .First(line => string.Equals(line.Key, "CatalogFile", StringComparison.OrdinalIgnoreCase)).Value[0]);

        public IEnumerable<string> DriverFiles => _sections.Value["SourceDisksFiles"].Select(line => InFolder(line.Key));

        /// <summary>
        /// Each [Manufacturer] line names a models section and its decorations (Models,
        /// Models.NTamd64 ...); each model line is "description = install section, hardware IDs".
        /// </summary>
        public IEnumerable<string> HardwareIds => _sections.Value["Manufacturer"]
            .SelectMany(line => line.Value.Skip(1).Select(decoration => line.Value[0] + "." + decoration).Prepend(line.Value[0]))
            .SelectMany(models => _sections.Value[models])
            .SelectMany(model => model.Value.Skip(1));

        private string InFolder(string fileName) => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), fileName);
    }
}
