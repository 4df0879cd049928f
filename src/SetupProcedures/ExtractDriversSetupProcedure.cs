/*
 * Copies the driver files of six bundles into per-driver folders under
 * DestinationRootDirectory\production\Windows10-x64. For each bundle, ExtractBundle copies every
 * file listed by the matching inf document, plus its catalog and the inf itself. The legacy driver
 * bundle serves both the AHCI and RAID folders, each with its own inf. DestinationRootDirectory
 * must be set before RunSetup is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    internal class ExtractDriversSetupProcedure : IExtractDriversSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IInfRepository _infRepository;
        private readonly IDriverRepository _driverRepository;
        private readonly IFileSystem _fileSystem;

        public ExtractDriversSetupProcedure(ILogger logger, IInfRepository infRepository, IDriverRepository driverRepository, IFileSystem fileSystem)
        {
            _logger = logger;
            _infRepository = infRepository;
            _driverRepository = driverRepository;
            _fileSystem = fileSystem;
        }

        public string DestinationRootDirectory { get; set; }

        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            // A null DestinationRootDirectory makes Path.Combine throw ArgumentNullException
            // before anything is copied.
            var osRootPath = Path.Combine(DestinationRootDirectory, @"production\Windows10-x64");

            // Bundles are processed one after another. A SetupException from one stops the run,
            // leaving the earlier folders already populated. The progress reporter is never
            // written to.
            await ExtractBundle(_driverRepository.VmdDriver, _infRepository.VmdInfDocument, Path.Combine(osRootPath, "VMD"));
            await ExtractBundle(_driverRepository.LegacyDriver, _infRepository.AhciInfDocument, Path.Combine(osRootPath, "AHCI"));
            await ExtractBundle(_driverRepository.LegacyDriver, _infRepository.RaidInfDocument, Path.Combine(osRootPath, "RAID"));
            await ExtractBundle(_driverRepository.HsaComponent, _infRepository.HsaComponentInfDocument, Path.Combine(osRootPath, "HsaComponent"));
            await ExtractBundle(_driverRepository.HsaExtension, _infRepository.HsaExtensionInfDocument, Path.Combine(osRootPath, "HsaExtension"));
            await ExtractBundle(_driverRepository.PinningComponent, _infRepository.PinningComponentInfDocument, Path.Combine(osRootPath, "PinningComponent"));

            // Only reached when every bundle was copied, so the result is a plain success with no
            // reboot.
            return new SetupResult(true, false);
        }

        private async Task ExtractBundle(IDriverBundle bundle, IInfDocument infDoc, string destDir)
        {
            if (!bundle.IsExtracted)
            {
                // A bundle must already be extracted on disk, because its files are copied from
                // the paths the inf document lists.
                throw new Core.SetupException(InternalErrorCode.Setup_DriverNotExtracted, $"Driver {bundle.Name} not extracted.");
            }

            var driverFiles = new List<string>(infDoc.DriverFiles);
            driverFiles.Add(infDoc.CatFile);
            driverFiles.Add(infDoc.Path);

            // CreateDirectory also creates missing parent folders and does nothing if the folder
            // exists, so reruns are harmless.
            _fileSystem.Directory.CreateDirectory(destDir);
            _logger.Info($"Copying driver files from bundle {bundle.Name} to {destDir}");

            await Task.Run(() =>
            {
                foreach (var driverFile in driverFiles)
                {
                    var fileName = _fileSystem.Path.GetFileName(driverFile);
                    // Existing destination files are overwritten. Files with the same name
                    // overwrite each other in list order, with the inf copied last.
                    _fileSystem.File.Copy(driverFile, _fileSystem.Path.Combine(destDir, fileName), true);
                }
            });
        }
    }
}
