/*
 * Small null-check helpers for objects and arguments.
 */
using System;

namespace SetupRST.Tools
{
    public static class ObjectExtensions
    {
        public static bool IsNull(object value)
        {
            return value == null;
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        /// <summary>
        /// A boxed value type is never null, so this throws only for null references and empty
        /// nullables, with the given name as ParamName.
        /// </summary>
        public static void ThrowOnNull(this object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }
}
