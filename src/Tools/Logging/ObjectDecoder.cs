/*
 * Renders any object as log text, recursing through inner exceptions so that each one follows its
 * parent on a new line after a ---> marker.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SetupRST.Tools.Logging
{
    /// <summary>
    /// Turns a logged object into text: an exception with its stack trace and inner exceptions,
    /// anything else through ToString.
    /// </summary>
    public class ObjectDecoder
    {
        public string Decode(object value)
        {
            // Anything that is not an exception, null included, goes through ToString, and null
            // prints as the word null.
            if (!(value is Exception exception))
            {
                return value?.ToString() ?? "null";
            }

            var text = new StringBuilder($"{exception.GetType().FullName}: {exception.Message}");
            if (exception.StackTrace != null)
            {
                text.Append(Environment.NewLine).Append(exception.StackTrace);
            }

            // An AggregateException contributes all of its InnerExceptions, and any other
            // exception at most its single InnerException; deeper levels carry their own --->
            // markers inside the recursed text.
            IEnumerable<Exception> inner = exception is AggregateException aggregate ? aggregate.InnerExceptions
                : exception.InnerException != null ? new[] { exception.InnerException } : new Exception[0];
            foreach (Exception innerException in inner)
            {
                text.Append(Environment.NewLine).Append(" ---> ").Append(Decode(innerException));
            }

            return text.ToString();
        }
    }
}
