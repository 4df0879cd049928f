/*
 * Turns internal error codes into user-facing text and separates warnings from fatal errors,
 * driven by attributes on InternalErrorCode members. ResourceKeyAttribute names a static string
 * property of Resources, and WarningAttribute marks a code as a warning and records whether it has
 * a user message. Any exception other than SetupException, and any code whose resource cannot be
 * resolved, falls back to ERROR_GENERIC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using Interfaces.Core;
using Localization.Languages;
using SetupRST.Tools;
using SetupRST.Utils;
using SetupRST.Core;
using Core;
using System.Reflection;

namespace SetupRST
{
    public class ErrorCodesHandler : IErrorCodesHandler
    {
        public string GetUserFriendlyMessage(Exception exception)
        {
            if (exception is SetupException setupException)
            {
                return GetMessage(setupException);
            }
            else
            {
                return Resources.ERROR_GENERIC;
            }
        }

        public string GetUserFriendlyMessage(InternalErrorCode code)
        {
            return GetMessage(code);
        }

        public IEnumerable<string> GetFilteredWarningsDataTemplates(IEnumerable<InternalErrorCode> warnings)
        {
            // Returns the resource keys of the user-visible warnings, not their texts.
            return GetWarningCodesForUser(warnings).Select(x => x.GetAttribute<WarningAttribute>().ResourceKey).ToList();
        }

        public IEnumerable<InternalErrorCode> GetWarningCodesForUser(IEnumerable<InternalErrorCode> errors)
        {
            return errors.Where(code => code.HasAttribute<WarningAttribute>() && code.GetAttribute<WarningAttribute>().HasUserMessage);
        }

        /// <summary>
        /// Looks up the key by reflection as a public static property name. A missing attribute, a
        /// missing property or a null value each leave ERROR_GENERIC.
        /// </summary>
        private string GetMessage(InternalErrorCode code)
        {
            var message = Resources.ERROR_GENERIC;
            var attribute = code.GetAttribute<ResourceKeyAttribute>();

            if (attribute.IsNotNull())
            {
                var resourceAsString = attribute.ResourceKey;

                PropertyInfo resource = typeof(Resources).GetProperty(resourceAsString, BindingFlags.Public | BindingFlags.Static);

                if (resource.IsNotNull())
                {
                    message = resource.GetValue(null, null) as string ?? message;
                }
            }

            return message;
        }

        private string GetMessage(SetupException exception)
        {
            return GetMessage(exception.InternalErrorCode);
        }

        /// <summary>
        /// A code counts as fatal when it has no WarningAttribute; order and duplicates are kept.
        /// For example, [A (warning), B, B] gives [B, B].
        /// </summary>
        public IEnumerable<InternalErrorCode> GetFatalErrors(IEnumerable<InternalErrorCode> errors)
        {
            var warnings = errors.Where(x => x.HasAttribute<WarningAttribute>());
            return errors.Where(code => !warnings.Contains(code)).ToList();
        }
    }
}
