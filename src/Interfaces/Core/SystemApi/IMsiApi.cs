using System;
using System.Collections.Generic;

namespace Interfaces.Core.SystemApi
{
    /// <summary>
    /// Windows Installer products and packages. Install and remove run silently and return true
    /// when a reboot is needed to finish; other failures throw.
    /// </summary>
    public interface IMsiApi
    {
        /// <summary>
        /// Product codes of the installed products of an upgrade code.
        /// </summary>
        IEnumerable<string> GetRelatedProducts(string upgradeCode);

        Version GetProductVersion(string productCode);

        bool InstallPackage(string packagePath);

        bool RemoveProduct(string productCode);
    }
}
