/*
 * Implements the client end of the gateway's callback contract. Connection state changes, incoming
 * media and methods invoked on the connection go to the MediaConnection given at construction;
 * stream state changes, methods invoked on a stream and keepalives are only logged.
 * UseSynchronizationContext is false, so these calls run on WCF's own threads rather than the
 * caller's context, and the connection's handlers must cope with that.
 */
using System.ServiceModel;
using Ozeki.MediaGateway.Log;
using Ozeki.MediaGateway.SilverlightService;

namespace Ozeki.MediaGateway.Client
{
    /// <summary>
    /// Receives the gateway's callbacks and hands them to the connection.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class ServiceCallback : ISilverlightServiceCallback
    {
        private readonly MediaConnection connection;

        public ServiceCallback(MediaConnection connection)
        {
            this.connection = connection;
        }

        public void ConnectionStateChanged(MConnectionState connectionState)
        {
            connection.OnConnectionStateChanged(connectionState);
        }

        public void PublishStreamStateChanged(string streamName, StreamState streamState)
        {
            Logger.Instance.LogEvent(LogCodes.TempDebug, "Published stream " + streamName + ": " + streamState);
        }

        public void PlayStreamStateChanged(string streamName, StreamState streamState)
        {
            Logger.Instance.LogEvent(LogCodes.TempDebug, "Played stream " + streamName + ": " + streamState);
        }

        /// <summary>
        /// The timestamp is dropped here; the connection gets only the stream name, codec, data
        /// type and bytes.
        /// </summary>
        public void MediaDataReceived(string streamName, CodecType codecType, DataType dataType, byte[] data, int timeStamp)
        {
            connection.OnMediaData(streamName, codecType, dataType, data);
        }

        public void MethodInvokedOnConnection(string methodName, object[] parameters)
        {
            connection.OnMethodInvoked(methodName, parameters);
        }

        public void MethodInvokedOnStream(string streamName, string methodName, object[] parameters)
        {
            Logger.Instance.LogEvent(LogCodes.StreamReceiverNoClient, streamName + ": " + methodName);
        }

        public void KeepaliveInvoked()
        {
            Logger.Instance.LogEvent(LogCodes.TempDebug, "Keepalive");
        }
    }
}
