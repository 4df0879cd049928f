/*
 * Carries an InternalErrorCode beside the message, so a catcher can tell which command-line rule
 * failed.
 */
using System;
using Interfaces.Core;

namespace Core.CommandLine
{
    public class CommandLineParserException : Exception
    {
        public CommandLineParserException(InternalErrorCode internalErrorCode, string message)
            : base(message)
        {
            InternalErrorCode = internalErrorCode;
        }

        public InternalErrorCode InternalErrorCode { get; }
    }
}
