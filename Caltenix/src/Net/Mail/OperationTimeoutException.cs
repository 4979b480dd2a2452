/*
 * Defines a serializable ApplicationException subtype for timed-out operations, offering message,
 * inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Caltenix.Net.Mail
{
    /// <summary>
    /// Summary description for OperationTimeoutException.
    /// </summary>
    [Serializable()]
    public class OperationTimeoutException : ApplicationException
    {
        public OperationTimeoutException(string message)
            : base(message)
        {

        }

        public OperationTimeoutException() { }

        public OperationTimeoutException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Called by runtime serialization to rebuild the exception.
        /// </summary>
        protected OperationTimeoutException(SerializationInfo info, StreamingContext context) { }

        /// <summary>
        /// Callers must hold the SerializationFormatter permission; writing the fields is left
        /// entirely to the base exception.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            base.GetObjectData(info, context);
        }
    }
}
