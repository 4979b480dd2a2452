using System;
using System.Runtime.Serialization;

namespace Caltenix.Net.Sockets
{
	/// <summary>
	/// 套接字读取编码使用的异常类。
	/// </summary>
	[Serializable()]
	public class OperationTimeoutException:System.ApplicationException
	{
		/// <summary>
		/// 方法构造
		/// </summary>
		public OperationTimeoutException()
		{
		}
		/// <summary>
		/// 方法构造
		/// </summary>
		/// <param name="message">异常信息</param>

		public OperationTimeoutException(string message):base(message){}

		/// <summary>
		/// 方法构造
		/// </summary>
		/// <param name="message">异常信息</param>
		/// <param name="innerException">导致异常的实际异常对象</param>
		public OperationTimeoutException(string message, Exception innerException):base(message, innerException){}


		/// <summary>
		/// 返回新建的异常实例
		/// </summary>
		/// <param name="info">流对象</param>
		/// <param name="context">指定源和目标</param>
		protected OperationTimeoutException(SerializationInfo info,StreamingContext context){}

		/// <summary>
		/// 获取序列化对象
		/// </summary>
		/// <param name="info">流对象</param>
		/// <param name="context">指定源和目标</param>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
		}

		
		
	}
}
