/*
 * Reads an INF file through the injected file system. For each line it drops everything from the
 * first ';' and trims what is left. A bracketed line changes the current section, and any other
 * nonempty line becomes a key with its trimmed, comma-separated values, filed under the section
 * last seen. The result groups these entries by section name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;

namespace Core.Inf
{
    /// <summary>
    /// Reads INF files: [sections], "key = value, value" lines and ';' comments.
    /// </summary>
    public class InfParser : IInfParser
    {
        private readonly IFileSystem _fileSystem;

        public InfParser(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public ILookup<string, KeyValuePair<string, string[]>> Parse(string path)
        {
            // Entries that come before any header fall under the empty section name.
            var section = string.Empty;
            var lines = new List<(string Section, KeyValuePair<string, string[]> Line)>();
            foreach (var rawLine in _fileSystem.File.ReadAllLines(path))
            {
                // The first ';' anywhere on the line is taken, so a ';' inside a value also cuts
                // the line off there.
                var comment = rawLine.IndexOf(';');
                var line = (comment < 0 ? rawLine : rawLine.Substring(0, comment)).Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (line.Length > 0)
                {
                    var equals = line.IndexOf('=');
                    var key = equals < 0 ? line : line.Substring(0, equals).Trim();
                    // Example: "a = x, y" gives key "a" with values ["x", "y"]; "a" alone gives
                    // key "a" with no values; "a=" gives one empty value, because splitting ""
                    // yields a single "".
                    var values = equals < 0 ? new string[0] : line.Substring(equals + 1).Split(',').Select(v => v.Trim()).ToArray();
                    lines.Add((section, new KeyValuePair<string, string[]>(key, values)));
                }
            }

            // Duplicate keys are kept in file order. A header that appears again later adds to the
            // same group, and "[Foo]" and "[foo]" share one group.
            return lines.ToLookup(l => l.Section, l => l.Line, StringComparer.OrdinalIgnoreCase);
        }
    }
}
