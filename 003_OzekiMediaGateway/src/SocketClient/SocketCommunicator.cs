using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Windows;

using System.IO;
using Ozeki.MediaGateway.Log;
namespace Ozeki.MediaGateway.SocketClient
{
    /// <summary>
    /// Connects to the gateway over TCP, sends the client ID once connected, then keeps one receive
    /// pending at a time and raises each received chunk as its own byte array.
    /// </summary>
    public class SocketCommunicator
    {
        #region Variables
        /// <summary>
        /// Used as both the send and receive buffer size, so a single receive delivers at most
        /// 80000 bytes.
        /// </summary>
        private const int BUFFER_SIZE = 80000;

        private Socket clientSocket;
        private string clientId;

        public event EventHandler<GenericEventArgs<Byte[]>> MediaReceivedOnSocket;

        public event EventHandler CloseConnection;


        #endregion

        #region Ctor

        public SocketCommunicator(string clientId)
        {
            this.clientId = clientId;          
        }


        #endregion

        #region Connect

        public void Connect(string serveraddress)
        {
                // Malformed addresses give null here, and Connect then returns without creating a
                // socket.
                string[] hostPort = GetHostPort(serveraddress);
                if (hostPort == null)
                    return;
                this.clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this.clientSocket.ReceiveBufferSize = this.clientSocket.SendBufferSize = BUFFER_SIZE;
                SocketAsyncEventArgs connectEventArgs = new SocketAsyncEventArgs {
                    RemoteEndPoint = new DnsEndPoint(hostPort[0], int.Parse(hostPort[1]) + 1),
#if SILVERLIGHT
                    SocketClientAccessPolicyProtocol = SocketClientAccessPolicyProtocol.Tcp
#endif
                };
                connectEventArgs.Completed += OnConnectCompleted;
                clientSocket.ConnectAsync(connectEventArgs);     
        }

        private void OnConnectCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                Logger.Instance.LogEvent(LogCodes.TempDebug, "Socket client Connceted Successfully!");
                // Identification is sent before receiving starts, so the server sees the client ID
                // first.
                this.SendIdentification();
            }
            else
            {
                Logger.Instance.LogEvent(LogCodes.TempDebug, "Socket client can'T Conncet to the server!");
                e.Dispose();
                OnCloseConnection();
            }
        }

        #endregion

        #region Start Receive

        public void StartReceiving()
        {
            SocketAsyncEventArgs receiveEventArgs;
            do
            {
                // Each receive gets a fresh buffer and event args, because the handler disposes the
                // previous ones.
                byte[] buffer = new byte[clientSocket.ReceiveBufferSize];

                receiveEventArgs = new SocketAsyncEventArgs();
                receiveEventArgs.Completed += this.OnReceiveCompleted;
                receiveEventArgs.SetBuffer(buffer, 0, buffer.Length);
                if (clientSocket.ReceiveAsync(receiveEventArgs))
                    return;

                // Marks a receive that finished synchronously, so the handler can tell it from an
                // asynchronous completion.
                receiveEventArgs.UserToken = true;

                // The handler has to be called directly here because Completed is not raised for a
                // synchronous completion. The loop then posts the next receive, so a stream that
                // keeps completing synchronously does not deepen the stack.
                OnReceiveCompleted(clientSocket, receiveEventArgs);
            } while (receiveEventArgs.BytesTransferred > 0);
        }
        private void OnReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Zero bytes means the peer closed the stream or the receive failed: no new receive
            // is posted then, and the connection is closed and reported.
            if (e.BytesTransferred > 0)
            {
                var tempEvent = MediaReceivedOnSocket;

                // The data is copied out so handlers own their array, independent of the socket
                // buffer.
                byte[] datas = new byte[e.BytesTransferred];
                Array.Copy(e.Buffer, datas, e.BytesTransferred);

                if (e.UserToken == null)
                {
                    try
                    {
                        e.Dispose();
                    }
                    catch
                    {
                    }

                    // On an asynchronous completion handlers run before the next receive is
                    // posted too, so chunks are raised one at a time and in order.
                    if (tempEvent != null)
                    {
                        tempEvent(this, new GenericEventArgs<Byte[]>(datas));

                    }

                    StartReceiving();

                }
                else
                {

                    // On a synchronous completion handlers run first, and StartReceiving's loop
                    // then posts the next receive.
                    if (tempEvent != null)
                    {
                        tempEvent(this, new GenericEventArgs<Byte[]>(datas));

                    }

                    try
                    {
                        e.Dispose();
                    }
                    catch
                    {

                    }

                }
            }
            else
            {
                e.Dispose();
                OnCloseConnection();
            }
        }

        #endregion

        #region Send Bytes

        public void Send_Bytes(byte[] buffer)
        {
            if (buffer == null)
                return;

            // Nagle is turned off so small media packets go out at once.
            this.clientSocket.NoDelay = true;
            SocketAsyncEventArgs socketEventArg = new SocketAsyncEventArgs();

            socketEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(socketEventArg_Completed);
            
            socketEventArg.SetBuffer(buffer, 0, buffer.Length);

            // If the socket has dropped, the buffer is discarded and the connection is closed and
            // reported.
            if (clientSocket.Connected)
            {
                clientSocket.SendAsync(socketEventArg);
            }
            else
                OnCloseConnection();

        }
        
        void socketEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Any failed send closes the socket and raises CloseConnection.
            if (e.SocketError != SocketError.Success)
            {
                OnCloseConnection();
            }
            try
            {
                e.Dispose();
            }
            catch
            {

            }

        }

        #endregion

        #region Identification

        /// <summary>
        /// Send the identification to the server.
        /// </summary>
        private void SendIdentification()
        {
            this.Send_Bytes(Encoding.UTF8.GetBytes(clientId));
            this.StartReceiving();

        }

        #endregion

        #region GetHostPort

        /// <summary>
        /// Gets the host port.
        /// </summary>
        /// <param name="serverAddress">The server address.</param>
        /// <returns></returns>
        private string[] GetHostPort(string serverAddress)
        {
            string[] hostPort = null;
            try
            {
                // Expects "host:port" with an optional "/path" after the port, e.g. "gw:4502/x"
                // gives ["gw", "4502"]. The port is not checked here, so a non-numeric port makes
                // int.Parse throw in Connect.
                string[] addressSegments = serverAddress.Split(':');
                if (addressSegments != null && addressSegments.Length >= 2)
                {
                    var portAndPath = addressSegments[1].Split('/');
                    if (portAndPath != null && portAndPath.Length >= 1)
                    {
                        hostPort = new string[2];

                        hostPort[0] = addressSegments[0];
                        hostPort[1] = portAndPath[0];
                    }
                }
                return hostPort;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Close Connection

        /// <summary>
        /// Called when [close connection].
        /// </summary>
        private void OnCloseConnection()
        {
            // The socket is closed before subscribers are told.
            this.Close();
            if (CloseConnection != null)
                CloseConnection(this, new EventArgs());
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            try
            {
                // Errors are ignored, including the case where Connect never created the socket.
                clientSocket.Close();
            }
            catch (Exception)
            {

            }
        }
        #endregion

    }
}
