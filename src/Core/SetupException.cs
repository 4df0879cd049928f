/*
 * An exception that carries an InternalErrorCode alongside its message. The code is written to
 * serialization data as an int under the property's name and read back the same way, so an
 * instance that is serialized and restored keeps its code.
 */
using System;
using System.Runtime.Serialization;
using Interfaces.Core;

namespace SetupRST.Core
{
    /// <summary>
    /// An error of setup that carries its internal error code.
    /// </summary>
    [Serializable]
    public class SetupException : Exception
    {
        public SetupException(InternalErrorCode internalErrorCode, string message)
            : base(message)
        {
            InternalErrorCode = internalErrorCode;
        }

        public SetupException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            InternalErrorCode = internalErrorCode;
        }

        protected SetupException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the entry stored by GetObjectData, so the name and the int type must match it.
            InternalErrorCode = (InternalErrorCode)info.GetInt32(nameof(InternalErrorCode));
        }

        public InternalErrorCode InternalErrorCode { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Called first so the message and inner exception are stored as well as the code.
            base.GetObjectData(info, context);
            info.AddValue(nameof(InternalErrorCode), (int)InternalErrorCode);
        }
    }
}
