using System;
using System.Collections.Generic;
using System.Linq;

using Interfaces.Core;

namespace SetupRST.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Get attribute for given InternalErrorCode enum value.
        /// </summary>
        /// <typeparam name="T"> The wanted type of attribute.</typeparam>
        /// <param name="value">The given InternalErrorCode enum value.</param>
        /// <returns>Attribyte matching a type we provide in T.</returns>
        public static T GetAttribute<T>(this InternalErrorCode value)
        {
            // SingleOrDefault throws when the field has more than one attribute of type T, and
            // returns the default when it has none.
            return value.GetAttributes<T>().SingleOrDefault();
        }

        /// <summary>
        /// Checks if given InternalErrorCode enum value has attribute of type T.
        /// </summary>
        /// <typeparam name="T"> The wanted type of attribute.</typeparam>
        /// <param name="value">The given InternalErrorCode enum value.</param>
        /// <returns>Boolean saying if given T attribute is present in enum value.</returns>
        public static bool HasAttribute<T>(this InternalErrorCode value)
        {
            return value.GetAttributes<T>().Any();
        }

        /// <summary>
        /// Get all attributrs for given enum value.
        /// </summary>
        /// <typeparam name="T"> The wanted types of attribute.</typeparam>
        /// <param name="value">The given InternalErrorCode enum value.</param>
        /// <returns>Attributes matching types we provide in T.</returns>
        private static IEnumerable<T> GetAttributes<T>(this InternalErrorCode value)
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            // Reads attributes from the enum field with that name; a value not defined in the enum
            // gives a null name, and GetField then fails.
            return type.GetField(name)
                       .GetCustomAttributes(false)
                       .OfType<T>();
        }
    }
}
