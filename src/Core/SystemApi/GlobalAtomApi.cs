/*
 * Wraps the kernel32 global atom functions. Add logs the name and returns the new atom, or throws
 * a Win32Exception built from the last error when the call returns zero. Find returns zero when no
 * atom of that name exists. Delete logs the atom and ignores the result of the delete call.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    /// <summary>
    /// Global atoms through kernel32.
    /// </summary>
    public class GlobalAtomApi : IGlobalAtomApi
    {
        private readonly ILogger _logger;

        public GlobalAtomApi(ILogger logger)
        {
            _logger = logger;
        }

        public ushort Add(string name)
        {
            _logger.Info($"Adding global atom {name}");
            var atom = GlobalAddAtom(name);
            if (atom == 0)
            {
                // SetLastError on the import lets the parameterless Win32Exception pick up the
                // error that GlobalAddAtom left.
                throw new Win32Exception();
            }
            return atom;
        }

        /// <summary>
        /// Zero means not found, which RebootPendingApi tests for.
        /// </summary>
        public ushort Find(string name) => GlobalFindAtom(name);

        public void Delete(ushort atom)
        {
            _logger.Info($"Deleting global atom {atom}");
            GlobalDeleteAtom(atom);
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern ushort GlobalAddAtom(string lpString);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern ushort GlobalFindAtom(string lpString);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern ushort GlobalDeleteAtom(ushort nAtom);
    }
}
