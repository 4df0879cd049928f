// Stand-in for the safe-mode installer's launcher, a separate program that this project does not hold.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace SmoiLauncher
{
    /// <summary>
    /// smoiLauncher.exe "setup path" "folder", started from RunOnce in safe mode: runs smoi.exe from
    /// its own folder, schedules setup again with the result, leaves safe boot and restarts Windows.
    /// </summary>
    public static class Program
    {
        private const string RunOnceKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

        public static int Main(string[] args)
        {
            // Without -nativeLauncher setup passes its Assembly.CodeBase, a file:/// URI.
            var setupPath = args[0].StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(args[0]).LocalPath : args[0];
            var folder = args[1];
            var smoi = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smoi.exe");
            var code = Run(smoi, $"\"{folder}\"");

            Registry.SetValue(RunOnceKey, "!SetupRST_RaidSwitchResult",
                $"\"{setupPath}\" -raidSwitchResult {unchecked((uint)code)} \"{folder}\" -nativeLauncher \"{setupPath}\"");
            Run("bcdedit.exe", "/deletevalue {current} safeboot");
            Run("shutdown.exe", "/r /t 0");
            return code;
        }

        private static int Run(string fileName, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
