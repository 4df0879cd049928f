using System;

namespace Interfaces.Core
{
    /// <summary>
    /// Marks a code as a warning. ResourceKey is the key of the DataTemplate that shows it; a
    /// warning without a key has no message for the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WarningAttribute : Attribute
    {
        public WarningAttribute(string resourceKey = null)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public bool HasUserMessage => ResourceKey != null;
    }
}
