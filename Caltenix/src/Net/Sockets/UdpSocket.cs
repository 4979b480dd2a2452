using System;
using System.Net;
using System.Net.Sockets;
using Caltenix.Net.Mail;

namespace Caltenix.Net.Sockets
{
    public class UdpSocket : IDisposable
    {
        int _sendWaitTime = 10000;
        int _receiveWaitTime = 10000;
        int _receiveBufferSize = 128;
        int _sendBufferSize = 128;

        private Socket _socket;
        public EndPoint remotePoint;
        bool CanReceive;
        byte[] _receiveBuffer;
        IAsyncResult _receiveAsyncResult;


        /// <summary>
        /// Get and set 
        /// </summary>
        public int SendBufferSize
        {
            get { return this._sendBufferSize; }
            set { this._sendBufferSize = value; }
        }
        /// <summary>
        /// Get and set 
        /// </summary>
        public int ReceiveBufferSize
        {
            get { return this._receiveBufferSize; }
            set { this._receiveBufferSize = value; }
        }


        /// <summary>
        /// Get and set timeout value for the feceive from remote host.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                return _receiveWaitTime;
            }
            set
            {
                _receiveWaitTime = value;
            }
        }
        /// <summary>
        /// Get and set timeout value for the send to the remote host.
        /// </summary>
        public int SendTimeout
        {
            get
            {
                return _sendWaitTime;
            }
            set
            {
                _sendWaitTime = value;
            }
        }

        public UdpSocket()
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, _sendWaitTime);
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, _receiveWaitTime);
        }

        /// <summary>
        /// send data for the end point,yon must set remoed point in the begining.
        /// </summary>
        public void Send(byte[] sendBuffer)
        {
            int sentBufferSize = _sendBufferSize;
            for (int sentBufferCount = 1; sentBufferCount <= sendBuffer.Length; sentBufferCount += sentBufferSize)
            {
                if (sendBuffer.Length - sentBufferCount < _sendBufferSize)
                {
                    sentBufferSize = sendBuffer.Length - sentBufferCount + 1;
                }
                IAsyncResult sendAsyncResult;
                sendAsyncResult = _socket.BeginSendTo(sendBuffer, sentBufferCount - 1, sentBufferSize, SocketFlags.None, remotePoint, null , null);
                if(!sendAsyncResult.AsyncWaitHandle.WaitOne(_sendWaitTime, false))
                {
                    throw new OperationTimeoutException();
                }
                _socket.EndSendTo(sendAsyncResult);
            }
        }

        /// <summary>
        /// Receive data from the end point,you will get data from remote point 
        /// in the remotePoint. 
        /// </summary>
        public byte[] Receive()
        {
            //a receive that timed out is still pending: the next call waits for it rather than starting another
            if (_receiveAsyncResult == null)
            {
                _receiveBuffer = new byte[65536];
                _receiveAsyncResult = _socket.BeginReceiveFrom(_receiveBuffer, 0, 65536, SocketFlags.None, ref remotePoint, null, null);
            }
            if(!_receiveAsyncResult.AsyncWaitHandle.WaitOne(_receiveWaitTime, false))
            {
                throw new OperationTimeoutException();
            }
            IAsyncResult receiveAsyncResult = _receiveAsyncResult;
            _receiveAsyncResult = null;
            int receiveCount = _socket.EndReceiveFrom(receiveAsyncResult, ref remotePoint);
            if (receiveCount >= 65536)
            {
                return _receiveBuffer;
            }
            else
            {
                byte[] b = new byte[receiveCount];
                System.Buffer.BlockCopy(_receiveBuffer, 0, b, 0, receiveCount);
                return b;
            }
            
        }
        #region IDisposable 成员

        /// <summary>
        /// Close down the udpsocket
        /// </summary>
        public void Dispose()
        {
           _socket.Shutdown(SocketShutdown.Both);
           _socket.Close();
        }

        #endregion
    }
}
