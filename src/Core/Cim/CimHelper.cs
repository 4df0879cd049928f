/*
 * Runs WQL against the local root\cimv2 WMI namespace. It either reads every matching object into
 * a dictionary of property name to value, or calls one method on every matching object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Interfaces.Core.Cim;
using Interfaces.Logging;

namespace Core.Cim
{
    /// <summary>
    /// WMI through System.Management.
    /// </summary>
    public class CimHelper : ICimHelper
    {
        private const string Namespace = @"\\.\root\cimv2";
        private readonly ILogger _logger;

        public CimHelper(ILogger logger)
        {
            _logger = logger;
        }

        public IList<IDictionary<string, object>> Query(string wql)
        {
            _logger.Info($"WMI query: {wql}");
            using (var searcher = new ManagementObjectSearcher(Namespace, wql))
            using (var results = searcher.Get())
            {
                // ToList runs the query before the using blocks dispose the searcher and the
                // result collection; a lazy sequence would be read only after both were disposed.
                // Each property keeps its raw WMI value, so an array property stays an array.
                return results.Cast<ManagementBaseObject>()
                    .Select(o => (IDictionary<string, object>)o.Properties.Cast<PropertyData>().ToDictionary(p => p.Name, p => p.Value))
                    .ToList();
            }
        }

        public void InvokeMethod(string wql, string methodName)
        {
            _logger.Info($"WMI method {methodName} on: {wql}");
            // EnablePrivileges turns on the caller's privileges for the calls made over this
            // scope.
            var scope = new ManagementScope(Namespace, new ConnectionOptions { EnablePrivileges = true });
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql)))
            using (var results = searcher.Get())
            {
                foreach (ManagementObject managementObject in results)
                {
                    // No arguments are passed and the method's return value is dropped; a query
                    // with no match invokes nothing.
                    managementObject.InvokeMethod(methodName, null);
                }
            }
        }
    }
}
