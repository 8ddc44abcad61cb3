using System.Windows.Controls;
using Ozeki.MediaGateway.Audio;

namespace Ozeki.MediaGateway
{
    /// <summary>
    /// Plays 8 kHz mono 16-bit PCM through a MediaElement. What is written while it plays is queued for it.
    /// </summary>
    public class AudioPlayer
    {
        private readonly PCMAudioDataContainer container = new PCMAudioDataContainer();
        private readonly MediaElement mediaElement = new MediaElement();

        internal void Start()
        {
            container.IsActive = true;
            mediaElement.SetSource(new PcmMediaStreamSource(container, 8000, 1));
            mediaElement.Play();
        }

        internal void Write(byte[] pcm)
        {
            container.WriteAudioStream(pcm);
        }

        internal void Stop()
        {
            container.IsActive = false;
            mediaElement.Stop();
        }
    }
}
