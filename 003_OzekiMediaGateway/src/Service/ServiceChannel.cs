using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Ozeki.MediaGateway.SilverlightService;

namespace Ozeki.MediaGateway.Service
{
    /// <summary>
    /// Opens the duplex channel to the gateway's service: binary messages over TCP, as net.tcp.
    /// </summary>
    internal static class ServiceChannel
    {
        /// <param name="address">host:port/path of the gateway.</param>
        /// <param name="timeout">Open, send and close timeout in milliseconds.</param>
        /// <param name="callback">Receives the gateway's callbacks.</param>
        public static ISilverlightService Open(string address, int timeout, ISilverlightServiceCallback callback)
        {
            TimeSpan span = TimeSpan.FromMilliseconds(timeout);
            CustomBinding binding = new CustomBinding(new BinaryMessageEncodingBindingElement(), new TcpTransportBindingElement())
            {
                OpenTimeout = span,
                SendTimeout = span,
                CloseTimeout = span,
                ReceiveTimeout = TimeSpan.MaxValue
            };
            EndpointAddress endpoint = new EndpointAddress("net.tcp://" + address);
            return new DuplexChannelFactory<ISilverlightService>(new InstanceContext(callback), binding, endpoint).CreateChannel();
        }
    }
}
