using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Caltenix.Net.Sockets {
	/// <summary>
	/// Provides TCP and UDP mode sockets functions.
	/// </summary>
	internal class TcpSocket : System.IDisposable {

		#region "Declare Valviable & Constant"
		protected Socket _socket = null;

        private string _serverName = null;
		private int _sendWaitTime = 10000;
		private int _receiveWaitTime = 10000;
		private int _port = 0;
		protected string _serverResponse = null;

		private int _receiveBufferSize = 128;
		private int _sendBufferSize = 128;
		private IAsyncResult _receiveResult = null;
		private byte[] _receiveBuffer = null;

		Encoding _encoding = Encoding.Default;
		#endregion

		#region "Constructor, Destructor"
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Intialize a new instant of TcpSocket object that provides TCP and UDP mode protocol functions.
		/// </summary>
        public TcpSocket()
        {
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, _sendWaitTime);
			_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, _receiveWaitTime);
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Intialize a new instant of TcpSocket object that provides TCP and UDP mode protocol functions.
		/// </summary>
		/// <param name="ServerName">Identify the external server name or IP.</param>
		/// <param name="Port">Identify the port number to communication.</param>
        public TcpSocket(string ServerName, int Port) : this()
        {
			_serverName = ServerName;
			_port = Port;
		}

		#endregion
		#region "Properties"
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Identify the encode language for data sending.
		/// </summary>
		public Encoding Encoding
		{
			get{ return _encoding; }
			set{ _encoding = value; }
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Indicat the response string received after last time communication.
		/// </summary>
		public string ServerResponse
		{
			get{ return _serverResponse; }
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Get the server response string in byte array format.
		/// </summary>
		/// <returns>A Byte array contents the server response string.</returns>
		public byte[] GetServerResponse()
		{
			return Encoding.ASCII.GetBytes(_serverResponse);
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Identify the byte number of package for each time data sended.
		/// </summary>
        public int SendBufferSize
        {
          get { return _sendBufferSize; }
          set { _sendBufferSize = value; }
        }
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Identify the byte number of package for each time data received. 
		/// </summary>
		public int ReceiveBufferSize
        {
          get{ return _receiveBufferSize; }
          set{ _receiveBufferSize = value; }
        }
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Identify the milisecond time delay for waitting to receive data.
		/// </summary>
		public int ReceiveTimeout
		{
			get{ return _receiveWaitTime; }
			set{ _receiveWaitTime = value; }
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Identify the milisecond time delay for waitting to send data.
		/// </summary>
		public int SendTimeout
		{
			get{ return _sendWaitTime; }
			set{ _sendWaitTime = value; }
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Indicate the internal System.Net.Sockets.Socket object which using by TcpSocket.
		/// </summary>
		protected Socket Socket
		{
			get{ return _socket; }
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Identify the external server to communication. Can be a DNS name, IP address.
		/// </summary>
        public string ServerName
        {
          get{ return _serverName; }
          set{ _serverName = value; }
        }
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Indicat the port number that using for communication.
		/// </summary>
        public int Port
        {
	      get{ return _port; }
	      set{ _port = value; }
        }
		#endregion

		#region "Private Methods"
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Method for util to handle socket excecption.
		/// </summary>
		/// <param name="e">The exception for handling.</param>
        private void HandleException(SocketException e)
        {
            switch (e.ErrorCode)
            {
                case 10014://WSAEFAULT
                case 10024://WSAEMFILE
                case 10051://WSAENETUNREACH
                case 10065://WSAEHOSTUNREACH
                case 11003://SERVICE_NON_RECOVERABLE
                case 11004://SERVICE_TYPE_NOT_FOUND
                    throw new System.ArgumentException();
                case 10035://WSAEWOULDBLOCK
                case 10048://WSAEADDRINUSE
                case 11002://SERVICE_TRY_AGAIN
                    System.Threading.Thread.Sleep(this._sendWaitTime);
                    this.Connect();
                    break;
                case 10036://WSAEINPROGRESS
                case 10037://WSAEALREADY
                    break;
                case 10050://WSAENETDOWN
                case 10053://WSAECONNABORTED
                case 10060://WSAETIMEDOUT
                case 10061://WSAECONNREFUSED
                case 10064://WSAEHOSTDOWN
                    throw new OperationTimeoutException();
                case 10091://WSAENOTINITIALISED
                case 11001://HOST_NOT_FOUND
                    throw new ConnectionException("Host Not Found");
                default:
                    throw new ConnectionException(e.Message);
            }
        }
		#endregion

		#region "Public Method"
        ////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Method for close the communication.
		/// </summary>
        public void Close()
        {
		    // Shutdown the Socket connection
		    _socket.Close();
        }
        ////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Make connection with external server which has the specified domain name and port.
		/// </summary>
		/// <param name="ServerName">Identify the external server name or IP.</param>
		/// <param name="Port">Identify the port number to communication.</param>
		/// <returns>Return the responsed string from external server.</returns>
        public string Connect(string ServerName, int Port)
        {
			_port = Port;
			_serverName = ServerName;
			IAsyncResult iar=null;
			try
			{
				 iar = Dns.BeginResolve(ServerName,null,null);
			}
			catch
			{
				throw ;
			}
			

			if (!iar.AsyncWaitHandle.WaitOne(_receiveWaitTime,false))
			{
				//timed out
				throw new ConnectionException("Unable to Resolve address.");
			}

			IPAddress addr;
			try 
			{	
				IPHostEntry IPHost = Dns.EndResolve(iar);
                addr = IPHost.AddressList[0];
			}
			catch(SocketException se)
			{
				// server name can not be resolve
				throw new ConnectionException(se.Message);
			}
			IPEndPoint remoteEndpoint = new IPEndPoint(addr, _port);
			// just pass the resolved address structure to the original Connect function
			
			return Connect(remoteEndpoint);
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Make connection with external server at the specified end point.
		/// </summary>
		/// <param name="RemoteEndPoint">The EndPoint of external server.</param>
		/// <returns>Responsed string from external server.</returns>
        public string Connect(System.Net.EndPoint RemoteEndPoint)
        {
			IAsyncResult iar;
			try
			{
              iar = _socket.BeginConnect(RemoteEndPoint,null,null);
              if(!iar.AsyncWaitHandle.WaitOne(_receiveWaitTime,false)){
				throw new OperationTimeoutException("Unable to connect.");
              }
              _socket.EndConnect(iar);
			}
			catch
			{
				 _socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
				{
					try
					{
						iar = _socket.BeginConnect(RemoteEndPoint,null,null);
                        if(!iar.AsyncWaitHandle.WaitOne(_receiveWaitTime,false)){
					  		throw new OperationTimeoutException("Unable to connect.");
                        }
                        _socket.EndConnect(iar);	
					}
					catch(SocketException se)
					{
						HandleException(se);
					}
				}
			}
			return Receive();
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Make connection with external server which has the specified ip address and port.
		/// </summary>
		/// <param name="IpAddress">Identify the external IP address.</param>
		/// <param name="Port">Identify the port number to communication.</param>
		/// <returns>Respones string from external server.</returns>
		public string Connect(IPAddress IpAddress,int Port)
		{
			_port = Port;
			_serverName = IpAddress.ToString();
			IPEndPoint remoteEndpoint=new IPEndPoint(IpAddress,Port);
			return Connect(remoteEndpoint);
		}
		/// <summary>
		/// Make connection with external server which has the current server name and port.
		/// </summary>		
		/// <returns>Respones string from external server.</returns>
		public string Connect()
		{
			if(_serverName==null || _port==0) throw new System.ArgumentNullException("HostName and Port are required.");
		    return Connect(_serverName,_port);			
		}
		////////////////////////////////////////////////////////////////////////////
		protected int AsyncReceive(ref byte[] receiveBuffer)
		{
			//a receive that timed out is still pending: the next call waits for it and hands back its buffer
			if (_receiveResult == null)
			{
				_receiveBuffer = receiveBuffer;
				_receiveResult = _socket.BeginReceive(receiveBuffer,0,receiveBuffer.Length,
					SocketFlags.None,null,null);
			}

			if(!_receiveResult.AsyncWaitHandle.WaitOne(_receiveWaitTime,true))
			{
				//timed out
				throw new OperationTimeoutException("Receive operation timedout.");
			}
			IAsyncResult iar = _receiveResult;
			_receiveResult = null;
			receiveBuffer = _receiveBuffer;
			return _socket.EndReceive(iar);
		}
		////////////////////////////////////////////////////////////////////////////
		public string Receive()
		{
			Encoding asciiEncoder = Encoding.ASCII;
			StringBuilder stringReceiver=new StringBuilder();
			NetworkStream netStream =new NetworkStream(_socket);
			StreamReader readString=new StreamReader(netStream,asciiEncoder);
			bool continueReading=true;
			while(continueReading)
			{
				string line=readString.ReadLine();
				if(!(line==null))
				{
					stringReceiver.Append(line);
					stringReceiver.Append("\n");
					if(!(line.IndexOf('-')==3))
						continueReading=false;
				}
				else
					continueReading=false;	
			}
			_serverResponse=stringReceiver.ToString();
			return _serverResponse;
		}
		////////////////////////////////////////////////////////////////////////////
		public byte[] ReceiveByte()
		{
			NetworkStream netStream =new NetworkStream(_socket);
			MemoryStream received = new MemoryStream();
			byte[] buffer = new byte[_receiveBufferSize];
			do
			{
				int length = AsyncReceive(ref buffer);
				if (length == 0) break;
				received.Write(buffer, 0, length);
			} while (netStream.DataAvailable);
			return received.ToArray();
		}
		////////////////////////////////////////////////////////////////////////////
        public string SendCommand(string Command)
        {
			SendData(Command);
			return Receive();
        }
		////////////////////////////////////////////////////////////////////////////
        public void SendData(string Data)
        {
			Byte[] szData = Encoding.GetBytes(Data);
			int SDataLength = SendBufferSize;
			for(int i=1;i<=szData.Length;i+=SDataLength)
			{
				if(szData.Length-i<SendBufferSize)
				{
					SDataLength = (szData.Length - i)+1;
				}
				IAsyncResult iar=_socket.BeginSend(szData,i-1,SDataLength,SocketFlags.None,null,null);
				if(!iar.AsyncWaitHandle.WaitOne(_sendWaitTime,false))
				{
					throw (new OperationTimeoutException());
				}
				_socket.EndSend(iar);
				if(DataSendProgress!=null)
				{
					DataSendProgress(this,new ProgressEventArgs(i));
				}
			}
		}
		////////////////////////////////////////////////////////////////////////////
        public void SendData(Byte[] szData)
        {
			int SDataLength = SendBufferSize;
			for(int i=1;i<=szData.Length;i+=SDataLength)
			{
				if(szData.Length-i<SendBufferSize)
				{
					
					SDataLength = (szData.Length - i)+1;
					
				}
				IAsyncResult iar=_socket.BeginSend(szData,i-1,SDataLength,SocketFlags.None,null,null);
				if(!iar.AsyncWaitHandle.WaitOne(_sendWaitTime,false))
				{
					throw (new OperationTimeoutException());
				}
				_socket.EndSend(iar);
				if(DataSendProgress!=null)
				{
					DataSendProgress(this,new ProgressEventArgs(i));
				}
			}
		}
		////////////////////////////////////////////////////////////////////////////
		public void SendData(Stream DataStream)
		{
			Byte[] szData = new byte[DataStream.Length];
			DataStream.Read(szData,0,szData.Length);
			for(int i=0;i<szData.Length;i+=SendBufferSize)
			{
				IAsyncResult iar=_socket.BeginSend(szData,i,Math.Min(SendBufferSize,szData.Length-i),SocketFlags.None,null,null);
				if(!iar.AsyncWaitHandle.WaitOne(_sendWaitTime,false))
				{
					throw (new OperationTimeoutException());
				}
				_socket.EndSend(iar);
				if(DataSendProgress!=null)
					DataSendProgress(this,new ProgressEventArgs(i));
			}
		}
		#endregion

        #region "Delegate & Event"
        ////////////////////////////////////////////////////////////////////////////
		public delegate void DataSendProgressEventHandler(object sender,ProgressEventArgs e);
        ////////////////////////////////////////////////////////////////////////////
		public event DataSendProgressEventHandler DataSendProgress;
		////////////////////////////////////////////////////////////////////////////
		public delegate void DataReceiveProgressEventHandler(object sender,ProgressEventArgs e);
        ////////////////////////////////////////////////////////////////////////////
		public event DataReceiveProgressEventHandler  DataReceiveProgress;
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Implement the System.IDisposable interface for dispose the Socket and free resource.
		/// </summary>
		public void Dispose()
		{
			_socket.Shutdown(SocketShutdown.Both);
			_socket.Close();
		}
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Make a call of dataReceive event delegate.
		/// </summary>
		/// <param name="bytes">Bytes to received after last communication.</param>
		protected void RaiseEvent(int bytes)
		{
			if(this.DataReceiveProgress!=null)
				DataReceiveProgress(this,new ProgressEventArgs(bytes));
		}		

		#endregion
	}

    ////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Used by event on the Sockets object to report on byte sent or received.
	/// </summary>
	public class ProgressEventArgs:EventArgs
	{
		int _bytes;
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Intialize a new instant of ProgressEventArgs object which used by event on the Sockets object to report on byte sent or received.
		/// </summary>
		/// <param name="sendReceiveBytes">The bytes needed to send.</param>
        public ProgressEventArgs(int sendReceiveBytes)
        {
			_bytes = sendReceiveBytes;
		}
        ////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Return the bytes to be sned.
		/// </summary>
		public int ByteSentReceived
		{
			get{return _bytes;}
		}
	}	
}
