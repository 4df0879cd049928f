using System.IO.Abstractions;
using System.Security.AccessControl;
using System.Security.Principal;
using Interfaces.Core;
using IFileSystem = Interfaces.Core.SystemApi.IFileSystem;

namespace Core
{
    /// <summary>
    /// A folder that, when setup creates it, only Administrators and SYSTEM may access (Windows ACLs).
    /// </summary>
    public class SecureDirectory : ISecureDirectory
    {
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// A new folder under the temporary folder.
        /// </summary>
        public SecureDirectory(IFileSystem fileSystem)
            : this(fileSystem, fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), fileSystem.Path.GetRandomFileName()))
        {
        }

        /// <summary>
        /// Creates the folder for Administrators and SYSTEM only; a folder that exists already is
        /// used as it is, with its own access rules.
        /// </summary>
        public SecureDirectory(IFileSystem fileSystem, string path)
        {
            _fileSystem = fileSystem;
            SecurePath = path;
            if (!_fileSystem.Directory.Exists(path))
            {
                _fileSystem.Directory.CreateDirectory(path, CreateSecurity());
            }
        }

        public string SecurePath { get; }

        /// <summary>
        /// Deletes the folder; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_fileSystem.Directory.Exists(SecurePath))
            {
                _fileSystem.Directory.Delete(SecurePath, true);
            }
        }

        private static DirectorySecurity CreateSecurity()
        {
            var security = new DirectorySecurity();
            security.SetAccessRuleProtection(true, false);
            foreach (var sid in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
            {
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid, null), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            }

            return security;
        }
    }
}
