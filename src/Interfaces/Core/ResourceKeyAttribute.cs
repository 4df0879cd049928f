using System;

namespace Interfaces.Core
{
    /// <summary>
    /// Names the public static string of Localization.Languages.Resources that describes a code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ResourceKeyAttribute : Attribute
    {
        public ResourceKeyAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }
    }
}
