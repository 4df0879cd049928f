/*
 * Turns exceptions and internal codes into user texts, and picks out the fatal codes, the warnings
 * that have a user message, and their DataTemplate keys.
 */
using System;
using System.Collections.Generic;
using Interfaces.Core;

namespace Interfaces
{
    public interface IErrorCodesHandler
    {
        string GetUserFriendlyMessage(Exception exception);
        string GetUserFriendlyMessage(InternalErrorCode code);
        IEnumerable<string> GetFilteredWarningsDataTemplates(IEnumerable<InternalErrorCode> warnings);
        IEnumerable<InternalErrorCode> GetWarningCodesForUser(IEnumerable<InternalErrorCode> errors);
        IEnumerable<InternalErrorCode> GetFatalErrors(IEnumerable<InternalErrorCode> errors);
    }
}
