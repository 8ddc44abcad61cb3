using System.Collections.Generic;
using Ozeki.MediaGateway.Audio.Speex;
using Ozeki.MediaGateway.SilverlightService;

namespace Ozeki.MediaGateway
{
    /// <summary>
    /// Publishes the microphone as a stream of the gateway: each 20 ms of PCM is encoded as one
    /// narrowband Speex frame, and five frames go out together.
    /// </summary>
    public class MediaStreamSender
    {
        /// <summary>
        /// 100 ms of PCM. Mono's net.tcp channel reads at most one message every 50 ms, so a
        /// message for each 20 ms frame would fall further and further behind.
        /// </summary>
        private const int PacketBytes = 5 * 320;
        private readonly MediaConnection connection;
        private readonly CodecSpeexNarrowband codec = new CodecSpeexNarrowband();
        private readonly List<byte> pending = new List<byte>();
        private Microphone microphone;
        private string streamName;
        private int timeStamp;

        public MediaStreamSender(MediaConnection connection)
        {
            this.connection = connection;
        }

        public void AttachMicrophone(Microphone microphone)
        {
            this.microphone = microphone;
        }

        public void Publish(string streamName)
        {
            this.streamName = streamName;
            connection.Service.BeginPublishMediaStream(streamName, connection.Sent(connection.Service.EndPublishMediaStream), null);
            if (microphone != null)
            {
                microphone.DataAvailable += OnMicrophoneData;
                microphone.Start();
            }
        }

        public void Close()
        {
            if (microphone != null)
            {
                microphone.DataAvailable -= OnMicrophoneData;
                microphone.Stop();
            }
            connection.Service.BeginClosePublishedStream(streamName, connection.Sent(connection.Service.EndClosePublishedStream), null);
        }

        private void OnMicrophoneData(object sender, GenericEventArgs<byte[]> e)
        {
            pending.AddRange(e.Item);
            while (pending.Count >= PacketBytes)
            {
                byte[] packet = pending.GetRange(0, PacketBytes).ToArray();
                pending.RemoveRange(0, PacketBytes);
                connection.Service.BeginSendMediaData(streamName, DataType.Audio, CodecType.Speex8000, codec.Encode(packet), timeStamp, connection.Sent(connection.Service.EndSendMediaData), null);
                timeStamp += 100;
            }
        }
    }
}
