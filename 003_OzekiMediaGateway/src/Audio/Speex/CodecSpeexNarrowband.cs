using Ozeki.Media.Codec.Speex.Implementation;

namespace Ozeki.MediaGateway.Audio.Speex
{
    /// <summary>
    /// Speex codec for narrow band sound-files: Sampling-rate: 8kHz.
    /// Encodes/decodes 20ms sound-data resulting in 38 bytes.
    /// </summary>
    class CodecSpeexNarrowband : CodecSpeexBase
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public CodecSpeexNarrowband()
            : base(BandMode.Narrow, 6)
        {
        }

        /// <summary>
        /// Sample rate used by the codec.
        /// </summary>
        /// <value>sample rate</value>
        public override int SampleRate
        {
            get
            {
                // Narrow band Speex runs at 8 kHz, so this must match the BandMode.Narrow passed
                // to the base constructor.
                return 8000;
            }
        }
    }
}
