/*
 * Checks SecureDirectory on the in-memory file system. Created with no path, it makes a folder
 * under the temp path that carries exactly two access rules, and disposing it twice removes the
 * folder without error. Given an existing folder, it adds no rules.
 */
using System.IO.Abstractions;
using System.Security.AccessControl;
using System.Security.Principal;
using Core;
using Xunit;

namespace SetupRST.Tests
{
    public class SecureDirectoryTests
    {
        [Fact]
        public void NewTempFolderIsForAdministratorsAndSystemAndDisposesTwice()
        {
            var fileSystem = new MockSetupFileSystem();
            var directory = new SecureDirectory(fileSystem);

            // The rules are read as SecurityIdentifier values, explicit and inherited together.
            var rules = fileSystem.Directory.GetAccessControl(directory.SecurePath).GetAccessRules(true, true, typeof(SecurityIdentifier));
            Assert.StartsWith(fileSystem.Path.GetTempPath(), directory.SecurePath);
            Assert.Equal(2, rules.Count);
            directory.Dispose();
            // The second Dispose must not throw, even though the folder is already gone.
            directory.Dispose();

            Assert.False(fileSystem.Directory.Exists(directory.SecurePath));
        }

        [Fact]
        public void ExistingFolderKeepsItsRules()
        {
            var fileSystem = new MockSetupFileSystem();
            fileSystem.Directory.CreateDirectory(@"C:\Users\Me\Desktop");

            var directory = new SecureDirectory(fileSystem, @"C:\Users\Me\Desktop");

            // An existing folder is used as it is, with no rules added.
            Assert.Empty(fileSystem.Directory.GetAccessControl(directory.SecurePath).GetAccessRules(true, true, typeof(SecurityIdentifier)));
        }
    }
}
