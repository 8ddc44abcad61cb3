using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.Channels;
using Ozeki.MediaGateway.Provider.Common.NetworkPackets;
using Ozeki.MediaGateway.SilverlightService;
using Ozeki.MediaGateway.Service;
using Ozeki.MediaGateway.Client;
using Ozeki.MediaGateway.Video;
using Ozeki.MediaGateway.SocketClient;
using Ozeki.MediaGateway.Log;
namespace Ozeki.MediaGateway
{
    #region Enums


    /// <summary>
    /// Outcome of the gateway connection.
    /// </summary>
    public enum ConnectionState
    {
        Success,
        Closed,
        Failed
    }
    #endregion

    /// <summary>
    /// Connection to the voice gateway: a duplex service channel for calls and callbacks, and a
    /// socket on the next port for the media of the played streams. Events and callbacks reach
    /// the phone on the UI thread, in the order they arrive.
    /// </summary>
    public class MediaConnection
    {
        private readonly string address;
        private readonly int timeout;
        private readonly string clientId = Guid.NewGuid().ToString();
        private readonly Dictionary<string, MediaStreamReceiver> receivers = new Dictionary<string, MediaStreamReceiver>();
        private readonly List<byte> socketData = new List<byte>();
        private SocketCommunicator socket;
        private Timer keepalive;
        private bool connected;

        public event EventHandler<GenericEventArgs<ConnectionState>> ConnectionStateChanged;

        /// <summary>
        /// The object whose public methods the gateway calls back.
        /// </summary>
        public object Client { get; set; }

        internal ISilverlightService Service { get; private set; }

        /// <param name="address">host:port/path of the gateway.</param>
        /// <param name="timeout">Timeout of the service channel in milliseconds.</param>
        public MediaConnection(string address, int timeout)
        {
            this.address = address;
            this.timeout = timeout;
        }

        /// <summary>
        /// Opens the channel and sends Connect with the client id that the media socket sends too.
        /// </summary>
        public void Connect()
        {
            try
            {
                Service = ServiceChannel.Open(address, timeout, new ServiceCallback(this));
                ((ICommunicationObject)Service).Closed += OnChannelClosed;
                ((ICommunicationObject)Service).Faulted += OnChannelClosed;
                Service.BeginConnect(new object[] { clientId }, OnConnectSent, null);
            }
            catch (Exception e)
            {
                OnConnectFailed(e);
            }
        }

        /// <summary>
        /// Invokes a method of the gateway by name.
        /// </summary>
        public void InvokeOnConnection(string methodName, params object[] parameters)
        {
            Service.BeginInvokeOnConnection(methodName, ParamConverter.ConvertParamsC2S(parameters), Sent(Service.EndInvokeOnConnection), null);
        }

        /// <summary>
        /// Ends a call to the service. A call that fails means that the gateway is gone, so the
        /// channel is aborted, which closes the connection.
        /// </summary>
        internal AsyncCallback Sent(Action<IAsyncResult> end)
        {
            return result =>
            {
                try
                {
                    end(result);
                }
                catch (Exception e)
                {
                    Logger.Instance.LogEvent(LogCodes.ConnectionFailed, e.Message);
                    ((ICommunicationObject)Service).Abort();
                }
            };
        }

        /// <summary>
        /// Keeps the session alive and finds out when the gateway is gone.
        /// </summary>
        private void SendKeepalive(object state)
        {
            try
            {
                Service.BeginInvokeKeepalive(Sent(Service.EndInvokeKeepalive), null);
            }
            catch (Exception e)
            {
                Logger.Instance.LogEvent(LogCodes.ConnectionFailed, e.Message);
            }
        }

        private void OnConnectSent(IAsyncResult result)
        {
            try
            {
                Service.EndConnect(result);
            }
            catch (Exception e)
            {
                OnConnectFailed(e);
            }
        }

        private void OnConnectFailed(Exception e)
        {
            Logger.Instance.LogEvent(LogCodes.ConnectionFailed, e.Message);
            Deployment.Current.Dispatcher.BeginInvoke(() => RaiseConnectionStateChanged(ConnectionState.Failed));
        }

        private void OnChannelClosed(object sender, EventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (connected)
                {
                    connected = false;
                    keepalive.Dispose();
                    RaiseConnectionStateChanged(ConnectionState.Closed);
                }
            });
        }

        private void RaiseConnectionStateChanged(ConnectionState state)
        {
            EventHandler<GenericEventArgs<ConnectionState>> handler = ConnectionStateChanged;
            if (handler != null) handler(this, new GenericEventArgs<ConnectionState>(state));
        }

        /// <summary>
        /// A trial gateway shows the trial notice and then works as a licensed one.
        /// </summary>
        internal void OnConnectionStateChanged(MConnectionState state)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                switch (state)
                {
                    case MConnectionState.LncTrialPeriod:
                        new WindowTrialPeriod().Show();
                        goto case MConnectionState.Success;
                    case MConnectionState.Success:
                        connected = true;
                        keepalive = new Timer(SendKeepalive, null, 5000, 5000);
                        socket = new SocketCommunicator(clientId);
                        socket.MediaReceivedOnSocket += OnMediaReceivedOnSocket;
                        socket.Connect(address);
                        RaiseConnectionStateChanged(ConnectionState.Success);
                        break;
                    default:
                        RaiseConnectionStateChanged(ConnectionState.Failed);
                        break;
                }
            });
        }

        internal void OnMethodInvoked(string methodName, object[] parameters)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => InvokeOnClient(methodName, ParamConverter.ConvertParamsS2C(parameters)));
        }

        /// <summary>
        /// Calls the Client's public method of that name; whole numbers become the parameter's enum.
        /// </summary>
        private void InvokeOnClient(string methodName, object[] parameters)
        {
            if (Client == null)
            {
                Logger.Instance.LogEvent(LogCodes.ERROR_MediaConnectionInvokeMethodNoClient, methodName);
                return;
            }
            MethodInfo method = Client.GetType().GetMethod(methodName);
            ParameterInfo[] expected = method == null ? null : method.GetParameters();
            if (expected == null || expected.Length != parameters.Length)
            {
                Logger.Instance.LogEvent(LogCodes.ERROR_MediaConnectionIvokeMethodParamMismatch, methodName);
                return;
            }
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                arguments[i] = expected[i].ParameterType.IsEnum && parameters[i] is int ? Enum.ToObject(expected[i].ParameterType, parameters[i]) : parameters[i];
            }
            try
            {
                method.Invoke(Client, arguments);
            }
            catch (ArgumentException)
            {
                Logger.Instance.LogEvent(LogCodes.ERROR_MediaConnectionIvokeMethodParamMismatch, methodName);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal void SetReceiver(string streamName, MediaStreamReceiver receiver)
        {
            lock (receivers)
            {
                if (receiver == null) receivers.Remove(streamName);
                else receivers[streamName] = receiver;
            }
        }

        internal void OnMediaData(string streamName, CodecType codecType, DataType dataType, byte[] data)
        {
            MediaStreamReceiver receiver;
            lock (receivers) receivers.TryGetValue(streamName, out receiver);
            if (receiver != null) receiver.OnMediaData(codecType, dataType, data);
        }

        /// <summary>
        /// A packet is its type (a byte) and the length of the rest (Int32), then for SLMedia the
        /// stream name, codec, data type, timestamp and the data. Chunks may split packets anywhere.
        /// </summary>
        private void OnMediaReceivedOnSocket(object sender, GenericEventArgs<byte[]> e)
        {
            lock (socketData)
            {
                socketData.AddRange(e.Item);
                byte[] data = socketData.ToArray();
                int offset = 0;
                while (data.Length - offset >= 5 && data.Length - offset - 5 >= BitConverter.ToInt32(data, offset + 1))
                {
                    int length = BitConverter.ToInt32(data, offset + 1);
                    if ((SLPacketType)data[offset] == SLPacketType.SLMedia)
                    {
                        BinaryReader reader = new BinaryReader(new MemoryStream(data, offset + 5, length));
                        string streamName = reader.ReadString();
                        CodecType codecType = (CodecType)reader.ReadByte();
                        DataType dataType = (DataType)reader.ReadByte();
                        reader.ReadInt32();
                        OnMediaData(streamName, codecType, dataType, reader.ReadBytes(length - (int)reader.BaseStream.Position));
                    }
                    offset += 5 + length;
                }
                socketData.RemoveRange(0, offset);
            }
        }
    }

    /// <summary>
    /// Kind of capture device.
    /// </summary>
    internal enum DeviceType
    {
        Microphone,
        Camera
    }

}
