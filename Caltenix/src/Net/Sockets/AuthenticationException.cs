using System;
using System.Runtime.Serialization;

namespace Caltenix.Net.Sockets
{
	/// <summary>
	/// Summary description for AuthenticationException.
	/// </summary>
	[Serializable()]
	public class AuthenticationException:System.ApplicationException
	{
		private bool _userOK;
		private bool _passwordOK;
		/// <summary>
		/// Intialize a new instant of AuthenticationException object.
		/// </summary>
		public AuthenticationException()
		{}

		/// <summary>
		/// Intialize a new instant of AuthenticationException object.
		/// </summary>
		/// <param name="userOK">Indicate the validity of mailbox name.</param>
		/// <param name="passwordOK">Indicate whether the password corrent.</param>
		/// <param name="message">The exception error message.</param>
		public AuthenticationException(bool userOK ,bool passwordOK, string message):base(message)
		{
			_userOK = userOK;
			_passwordOK = passwordOK;
		}
		/// <summary>
		/// Indicate the validity of mailbox name.
		/// </summary>
		public bool MailboxExist
		{
			get{ return _userOK; }
		}
		/// <summary>
		/// Indicate whether the password corrent.
		/// </summary>
		public bool IsPasswordOK
		{
			get{ return _passwordOK; }
		}

		/// <summary>
		/// Intialize a new instant of AuthenticationException object.
		/// </summary>
		/// <param name="message">The exception error message.</param>
		/// <param name="innerException">The inner exception reference.</param>
		public AuthenticationException(string message, Exception innerException):base(message, innerException){}

		protected AuthenticationException(SerializationInfo info,StreamingContext context)
		{
			this._userOK = info.GetBoolean("user");
			this._passwordOK = info.GetBoolean("password");
		}
		/// <summary>
		/// Intialize a new instant of AuthenticationException object.
		/// </summary>
		/// <param name="message">The exception error message.</param>
		public AuthenticationException(string message):base(message){}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
			info.AddValue("user",this._userOK);
			info.AddValue("password",this._passwordOK);
		}
	}
}
