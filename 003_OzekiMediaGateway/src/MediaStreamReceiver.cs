/*
 * Plays one named stream from the gateway into an audio player. Play records the name and
 * registers this object with the connection, so media for that name reaches OnMediaData; it then
 * starts the player and asks the service to play. Close unregisters, asks the service to stop and
 * stops the player. Play does not start a player that is attached after it, and audio that arrives
 * with no player is dropped.
 */
using Ozeki.MediaGateway.Audio.Speex;
using Ozeki.MediaGateway.SilverlightService;

namespace Ozeki.MediaGateway
{
    /// <summary>
    /// Plays a stream of the gateway: each of its audio packets is decoded and written into the audio player.
    /// </summary>
    public class MediaStreamReceiver
    {
        private readonly MediaConnection connection;
        private readonly CodecSpeexNarrowband codec = new CodecSpeexNarrowband();
        private AudioPlayer audioPlayer;
        private string streamName;

        public MediaStreamReceiver(MediaConnection connection)
        {
            this.connection = connection;
        }

        public void AttachAudioPlayer(AudioPlayer audioPlayer)
        {
            this.audioPlayer = audioPlayer;
        }

        public void Play(string streamName)
        {
            this.streamName = streamName;
            connection.SetReceiver(streamName, this);
            if (audioPlayer != null)
            {
                audioPlayer.Start();
            }
            connection.Service.BeginPlayMediaStream(streamName, connection.Sent(connection.Service.EndPlayMediaStream), null);
        }

        public void Close()
        {
            connection.SetReceiver(streamName, null);
            connection.Service.BeginStopPlaying(streamName, connection.Sent(connection.Service.EndStopPlaying), null);
            if (audioPlayer != null)
            {
                audioPlayer.Stop();
            }
        }

        internal void OnMediaData(CodecType codecType, DataType dataType, byte[] data)
        {
            if (dataType == DataType.Audio && audioPlayer != null)
            {
                // Only Speex8000 payloads go through the narrowband decoder; bytes in any other
                // codec reach the player unchanged, and non-audio data is ignored.
                audioPlayer.Write(codecType == CodecType.Speex8000 ? codec.Decode(data) : data);
            }
        }
    }
}
