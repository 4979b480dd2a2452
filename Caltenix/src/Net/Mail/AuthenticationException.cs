using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Caltenix.Net.Mail
{
	#region 身份验证异常
	/// <summary>
	/// 身份验证异常
	/// </summary>
	[Serializable]
	public class AuthenticationException : ApplicationException
	{
		private bool _userOK;
		private bool _passwordOK;

		/// <summary>
		/// 无参构造
		/// </summary>
		public AuthenticationException()
		{
		}

		/// <summary>
		/// 用于指明邮箱存在但密码错误时的情况
		/// </summary>
		/// <param name="userOK">邮箱状态正常</param>
		/// <param name="passwordOK">密码状态正常</param>
		/// <param name="message">错误消息</param>
		public AuthenticationException(bool userOK, bool passwordOK, string message) : base(message)
		{
			this._userOK = userOK;
			this._passwordOK = passwordOK;
		}

		/// <summary>
		/// 邮箱状态
		/// </summary>
		public bool MailboxExist
		{
			get { return this._userOK; }
		}
		/// <summary>
		/// 密码状态
		/// </summary>
		public bool IsPasswordOK
		{
			get { return this._passwordOK; }
		}


		#region 构造
		/// <summary>
		/// 使用指定的错误信息和对作为此异常原因的内部异常的引用来初始化 AuthenticationException 类的新实例。
		/// </summary>
		/// <param name="message">解释异常原因的错误信息。</param>
		/// <param name="innerException">导致当前异常的异常；如果未指定内部异常，则是一个null引用（在Visual Basic 中为 Nothing）。</param>
		public AuthenticationException(string message, Exception innerException)
			: base(message, innerException)
		{

		}
		/// <summary>
		/// 初始化 AuthenticationException 类的新实例，该实例是使用序列化数据和上下文信息创建的。
		/// </summary>
		/// <param name="info">一个对象，包含有关所引发异常的序列化的对象数据。</param>
		/// <param name="context">包含有关源或目标的信息。</param>
		protected AuthenticationException(SerializationInfo info, StreamingContext context)
		{
			this._userOK = info.GetBoolean("user");
			this._passwordOK = info.GetBoolean("password");
		}
		/// <summary>
		/// 使用指定的错误信息初始化 AuthenticationException 类的新实例。
		/// </summary>
		/// <param name="message">解释异常原因的错误信息。</param>
		public AuthenticationException(string message) : base(message) { }
		#endregion

		#region GetObjectData
		/// <summary>
		/// 当在派生类中被重写时，设置 SerializationInfo 和上下文参数中的一个带有有关异常的信息。
		/// </summary>
		/// <param name="info">一个对象，它包含序列化的对象数据。</param>
		/// <param name="context">包含有关序列化流源或目标的信息。</param>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("user", this._userOK);
			info.AddValue("password", this._passwordOK);
		}
		#endregion
	}
	#endregion
}
