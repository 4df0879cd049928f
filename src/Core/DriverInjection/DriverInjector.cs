/*
 * Adds an INF's driver to the Windows recovery environment image by running external tools in
 * order. reagentc mounts the image into a newly made secure folder under the temp path, dism adds
 * the driver, and reagentc unmounts with /commit to save the change. The work runs on a worker
 * thread and reports progress at 40, 80 and 100. Any tool's non-zero exit stops the sequence with
 * a SetupException.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Cim;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using SetupRST.Core;

namespace Core.DriverInjection
{
    /// <summary>
    /// Adds a driver to the Windows recovery image with reagentc and dism.
    /// </summary>
    public class DriverInjector : IDriverInjector
    {
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly Func<string, ISecureDirectory> _directoryFactory;

        public DriverInjector(ILogger logger, IFileSystem fileSystem, ICimHelper cimHelper, Func<string, ISecureDirectory> directoryFactory)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _directoryFactory = directoryFactory;
        }

        /// <summary>
        /// Mounts the recovery image into a secure folder, adds the driver and commits the image. A
        /// tool that exits with a non-zero code throws.
        /// </summary>
        public Task InjectDriverToRecoveryPartitionsAsync(IInfDocument infDocument, IProgress<int> progress)
        {
            return Task.Run(() =>
            {
                // GetRandomFileName gives a new name on each call, such as abc12def.x3y, so
                // separate runs do not share a mount folder.
                var mountPath = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), _fileSystem.Path.GetRandomFileName());
                using (var mountDirectory = _directoryFactory(mountPath))
                {
                    var path = mountDirectory.SecurePath;
                    // Paths are quoted so that folders containing spaces reach the tool as a
                    // single argument.
                    Run("reagentc.exe", $"/mountre /path \"{path}\"");
                    progress.Report(40);
                    Run("dism.exe", $"/Image:\"{path}\" /Add-Driver /Driver:\"{infDocument.Path}\"");
                    progress.Report(80);
                    Run("reagentc.exe", $"/unmountre /path \"{path}\" /commit");
                    progress.Report(100);
                }
            });
        }

        private void Run(string fileName, string arguments)
        {
            _logger.Info($"Running {fileName} {arguments}");
            // CreateNoWindow only takes effect with UseShellExecute false; the tool runs without a
            // window and the call blocks until it exits.
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new SetupException(InternalErrorCode.SetupProcedure_DriverInjectionFailed,
                        $"{fileName} {arguments} exited with code {process.ExitCode}.");
                }
            }
        }
    }
}
