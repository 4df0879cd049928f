/*
 * Defines a SetupException subtype for failures while creating dependencies; each constructor only
 * forwards the error code, message, inner exception or serialization data to the base class.
 */
using System;
using System.Runtime.Serialization;
using Interfaces.Core;
using SetupRST.Core;

namespace SetupRST.DependencyInjection
{
    public class DependencyCreationException : SetupException
    {
        public DependencyCreationException(InternalErrorCode internalErrorCode, string message) 
            : base(internalErrorCode, message)
        {
        }

        public DependencyCreationException(InternalErrorCode internalErrorCode, string message, Exception innerException) 
            : base(internalErrorCode, message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, used when an instance is rebuilt from SerializationInfo.
        /// </summary>
        protected DependencyCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
