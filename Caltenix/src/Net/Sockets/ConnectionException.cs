/*
 * Exception the socket code throws for connection failures, such as an unresolved host, with the
 * usual message and inner-exception constructors and serialization support.
 */
using System;
using System.Runtime.Serialization;

namespace Caltenix.Net.Sockets
{
	/// <summary>
	/// Used by Sockets components for signalling connection error.
	/// </summary>
	[Serializable()]
	public class ConnectionException : System.ApplicationException
	{
		public ConnectionException()
		{
		
		}
		public ConnectionException(string message):base(message){}

		public ConnectionException(string message, Exception innerException):base(message, innerException){}

		protected ConnectionException(SerializationInfo info,StreamingContext context){}

		/// <summary>
		/// The type has no fields of its own, so GetObjectData adds nothing to the base data. The
		/// attribute demands serialization-formatter permission from callers.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
		}
	}
}
