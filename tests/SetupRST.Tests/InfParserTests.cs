/*
 * Checks the INF parser on small files, each written to a temp file that Dispose deletes. Sections
 * keep file order and are looked up without regard to case. Comment lines, trailing comments and
 * blank lines are dropped, and names, keys and values are trimmed. InfDocument collects hardware
 * IDs only from the models sections that the Manufacturer section names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Inf;
using Core.SystemApi;
using Xunit;

namespace SetupRST.Tests
{
    public class InfParserTests : IDisposable
    {
        private readonly string _path = Path.GetTempFileName();

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void ReadsSectionsKeysAndValuesWithoutComments()
        {
            // The input covers a comment-only line, a trailing "; catalog" comment, a blank line,
            // and a section header with spaces inside and around the brackets.
            File.WriteAllLines(_path, new[] { "; header", "[Version]", "CatalogFile = a.cat ; catalog", "", " [ Manufacturer ] ", "%Mfg% = Models , NTamd64" });

            var sections = new InfParser(new FileSystem()).Parse(_path);

            Assert.Equal(new List<string> { "Version", "Manufacturer" }, sections.Select(s => s.Key).ToList());
            // The lookup by "VERSION" finds the section parsed as "Version", and the value "a.cat"
            // has lost its trailing comment.
            Assert.Equal(new List<string> { "CatalogFile=a.cat" }, sections["VERSION"].Select(l => l.Key + "=" + string.Join("|", l.Value)).ToList());
            // Values are split on commas and trimmed, so "Models , NTamd64" becomes two values.
            Assert.Equal(new List<string> { "%Mfg%=Models|NTamd64" }, sections["manufacturer"].Select(l => l.Key + "=" + string.Join("|", l.Value)).ToList());
        }

        [Fact]
        public void HardwareIdsComeFromTheModelsSectionsThatManufacturerNames()
        {
            File.WriteAllLines(_path, new[]
            {
                "[Manufacturer]", "%A% = Models, NTamd64", "[Models]", "%D% = Install, PCI\\VEN_1&DEV_1",
                "[Models.NTamd64]", "%D% = Install, PCI\\VEN_1&DEV_2, PCI\\VEN_1&CC_0104", "[Other]", "%D% = Install, PCI\\VEN_1&DEV_3",
            });

            // Manufacturer names "Models" with the decoration NTamd64, so both [Models] and
            // [Models.NTamd64] are read, in that order. [Other] is not named, so DEV_3 is absent.
            // The install section name before the IDs is never treated as an ID.
            Assert.Equal(new List<string> { "PCI\\VEN_1&DEV_1", "PCI\\VEN_1&DEV_2", "PCI\\VEN_1&CC_0104" }, new InfDocument(_path) { Parser = new InfParser(new FileSystem()) }.HardwareIds.ToList());
        }
    }
}
