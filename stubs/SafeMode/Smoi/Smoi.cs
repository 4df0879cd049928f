// Stand-in for the safe-mode installer, a separate program that this project does not hold.
using System.Diagnostics;
using System.IO;

namespace Smoi
{
    /// <summary>
    /// smoi.exe "folder": installs every driver package that the RAID switch extracted under the
    /// folder and exits with the installer's code (0, 3010 or a failure code).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var arguments = $"/add-driver \"{Path.Combine(args[0], "*.inf")}\" /subdirs /install";
            using (var process = Process.Start(new ProcessStartInfo("pnputil.exe", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
