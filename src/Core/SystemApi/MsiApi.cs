/*
 * Calls Windows Installer in msi.dll to list products by upgrade code, read a product's version,
 * install a package and remove a product. Install and remove first set the internal UI level to
 * none and pass REBOOT=ReallySuppress. Both hand their result to NeedsReboot, which throws a
 * Win32Exception for any code other than success or success-with-reboot-required and returns true
 * only for the second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    /// <summary>
    /// Windows Installer through msi.dll, without UI and without letting it restart Windows.
    /// </summary>
    public class MsiApi : IMsiApi
    {
        /// <summary>
        /// Returned by the enumeration once the index passes the last related product.
        /// </summary>
        private const uint ErrorNoMoreItems = 259;
        private const int InstallUiLevelNone = 2;
        private const int InstallStateAbsent = 2;
        private const string SilentCommandLine = "REBOOT=ReallySuppress";

        private readonly ILogger _logger;

        public MsiApi(ILogger logger, IFileSystem fileSystem)
        {
            _logger = logger;
        }

        public IEnumerable<string> GetRelatedProducts(string upgradeCode)
        {
            var products = new List<string>();
            // The same buffer is reused, and each successful call overwrites it with the next
            // product code.
            var product = new StringBuilder(39);
            uint result;
            // The index counts up from 0 and the loop stops at the first nonzero result. Example:
            // two related products give 0, 0, then 259, so two codes are returned; with none, 259
            // comes at once and the list is empty.
            for (uint i = 0; (result = MsiEnumRelatedProducts(upgradeCode, 0, i, product)) == 0; i++)
            {
                products.Add(product.ToString());
            }
            // Any other nonzero result is thrown, and the codes already collected are discarded.
            if (result != ErrorNoMoreItems)
            {
                throw new Win32Exception((int)result);
            }
            return products;
        }

        public Version GetProductVersion(string productCode)
        {
            // Passed by ref as the buffer size in characters; any nonzero result, including one
            // for a buffer that is too small, throws below.
            var length = 64;
            var version = new StringBuilder(length);
            var result = MsiGetProductInfo(productCode, "VersionString", version, ref length);
            if (result != 0)
            {
                throw new Win32Exception((int)result);
            }
            // Throws if the string is not a dotted version.
            return new Version(version.ToString());
        }

        public bool InstallPackage(string packagePath)
        {
            _logger.Info($"Installing package {packagePath}");
            MsiSetInternalUI(InstallUiLevelNone, IntPtr.Zero);
            return NeedsReboot(MsiInstallProduct(packagePath, SilentCommandLine));
        }

        public bool RemoveProduct(string productCode)
        {
            _logger.Info($"Removing product {productCode}");
            MsiSetInternalUI(InstallUiLevelNone, IntPtr.Zero);
            // The absent install state asks Windows Installer to remove the product.
            return NeedsReboot(MsiConfigureProductEx(productCode, 0, InstallStateAbsent, SilentCommandLine));
        }

        private bool NeedsReboot(uint result)
        {
            _logger.Info($"Windows Installer returned {result}");
            // Example: 0 returns false and the reboot-required code returns true; any other code
            // throws.
            if (result != (uint)WindowsError.SUCCESS && result != (uint)WindowsError.SUCCESS_REBOOT_REQUIRED)
            {
                throw new Win32Exception((int)result);
            }
            return result == (uint)WindowsError.SUCCESS_REBOOT_REQUIRED;
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint iProductIndex, StringBuilder lpProductBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern int MsiSetInternalUI(int dwUILevel, IntPtr phWnd);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiInstallProduct(string szPackagePath, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiConfigureProductEx(string szProduct, int iInstallLevel, int eInstallState, string szCommandLine);
    }
}
