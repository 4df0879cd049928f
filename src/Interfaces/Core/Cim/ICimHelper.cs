using System.Collections.Generic;

namespace Interfaces.Core.Cim
{
    /// <summary>
    /// WMI access in root\cimv2.
    /// </summary>
    public interface ICimHelper
    {
        /// <summary>
        /// The properties of each object that the WQL query finds, by name.
        /// </summary>
        IList<IDictionary<string, object>> Query(string wql);

        /// <summary>
        /// Calls a method without arguments on each object that the query finds, with the caller's
        /// privileges enabled.
        /// </summary>
        void InvokeMethod(string wql, string methodName);
    }
}
