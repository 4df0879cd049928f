/*
 * Runs the ExtractDrivers mode from start to end. It loads the bundles into a temp data folder and
 * builds the driver and INF repositories from them, then lets SetupModel dispatch to a real
 * ExtractDriversSetupProcedure while the other six procedure slots share one fake. Each test
 * instance works under its own random root, and Dispose deletes it recursively. One test compares
 * the folder tree written below the output root. The other blocks a bundle, and the run must
 * throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Config;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.SetupProcedures;
using SetupRST.Core;
using SetupRST.DependencyInjection;
using SetupRST.SetupProcedures;
using Xunit;

namespace SetupRST.Tests
{
    public class ExtractDriversTests : IDisposable
    {
        /// <summary>
        /// The data folder and the output folder both sit under this root, so one recursive delete
        /// in Dispose removes everything a test wrote.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Loads the bundles as App does, a file in the way of each blocked bundle's folder, then
        /// runs the extract job.
        /// </summary>
        private Task<ISetupResult> RunExtract(params string[] blockedBundles)
        {
            var logger = new MemoryLogger();
            var dependencies = new SetupDependenciesRepository(logger, new FileSystem(), new Config(), _ => { });
            var dataDirectory = new FakeSecureDirectory { SecurePath = Path.Combine(_root, "data") };
            Directory.CreateDirectory(dataDirectory.SecurePath);
            foreach (var bundle in blockedBundles)
            {
                // The empty file has the bundle's name, so that path is already taken when the
                // procedure tries to use it for the bundle.
                File.WriteAllText(Path.Combine(dataDirectory.SecurePath, bundle), "");
            }

            dependencies.DriverRepository.LoadBundles(dataDirectory);
            // The INF repository reads from the driver repository, so it must be loaded after
            // LoadBundles.
            dependencies.InfRepository.Load(dependencies.DriverRepository);
            var extract = new ExtractDriversSetupProcedure(logger, dependencies.InfRepository, dependencies.DriverRepository, dependencies.FileSystem);
            var other = new FakeProcedure();
            // The extract procedure goes in the fifth slot, the position SetupProceduresRepository
            // uses for ExtractDrivers. Every other slot holds the same fake.
            var model = new SetupModel(logger, dataDirectory, new SetupProceduresRepository(other, other, other, other, extract, other, other),
                new FakeRebootPendingApi(), new FakeDowngradeGuard(), new FakePlatformConfiguration());
            return model.RunSetup(new SetupConfig { ConfiguredMode = SetupMode.ExtractDrivers, ExtractDriversRootPath = Path.Combine(_root, "out") });
        }

        [Fact]
        public async Task ExtractsEachDriverWithItsCatalogAndFiles()
        {
            var result = await RunExtract();

            var osRoot = Path.Combine(_root, "out", @"production\Windows10-x64");
            // The ordinal sort makes the result independent of enumeration order. Each entry reads
            // "folder: file file …", for example "VMD: vmd.cat vmd.inf vmd.sys".
            var tree = Directory.GetDirectories(osRoot).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => Path.GetFileName(d) + ": " + string.Join(" ", Directory.GetFiles(d).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal)))
                .ToList();
            Assert.True(result.IsSuccessful);
            // legacy.sys is expected in both the AHCI and the RAID folders, so a file shared by
            // two drivers is copied to each of them.
            Assert.Equal(new List<string>
            {
                "AHCI: ahci.cat ahci.inf legacy.sys",
                "HsaComponent: hsacomponent.cat hsacomponent.exe hsacomponent.inf",
                "HsaExtension: hsaextension.cat hsaextension.dll hsaextension.inf",
                "PinningComponent: pinning.cat pinning.dll pinning.inf",
                "RAID: legacy.sys raid.cat raid.inf",
                "VMD: vmd.cat vmd.inf vmd.sys",
            }, tree);
        }

        [Fact]
        public async Task BundleThatIsNotExtractedStopsTheRun()
        {
            var exception = await Assert.ThrowsAsync<SetupException>(() => RunExtract("HsaExtension"));

            // The run stops with Setup_DriverNotExtracted, and the message names the bundle that
            // could not be extracted.
            Assert.Equal(InternalErrorCode.Setup_DriverNotExtracted, exception.InternalErrorCode);
            Assert.Contains("HsaExtension", exception.Message);
        }
    }
}
