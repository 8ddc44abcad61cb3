using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using System.IO;

namespace Ozeki.MediaGateway.Audio
{
    /// <summary>
    /// PCM Audio Stream Source
    /// </summary>
    class PcmMediaStreamSource : MediaStreamSource
    {
        #region Members

        public delegate void indicateIncommingDataEventType(byte[] data);
        public event indicateIncommingDataEventType OnIndicateIncommingData;

        const int BitsPerSample = 16;

        // Audio stream
        MemoryStream audioStream;
        private MemoryStream mentendohang;

        private MediaStreamDescription audioStreamDescription;

        private PCMAudioDataContainer container;

        // The current position at the start of the current frame.
        long currentFrameStartPosition;

        // The size of a single frame.
        int currentFrameSize;

        // Sample Rate.
        int sampleRate;

        // Channel Count.
        int channelCount;

        // Avg bytes per sec.
        int byteRate;

        // Block align.
        short blockAlign;

        // The duration of each sample.
        long sampleduration;


        // The stream start time.
        long startPosition;

        // The current position in the stream.
        long currentPosition;

        // The last recieved time stamp
        long currentTimeStamp;

        // Empty Sample Dictionary
        private Dictionary<MediaSampleAttributeKeys, string> emptySampleDict = new Dictionary<MediaSampleAttributeKeys, string>();

        #endregion

        #region Stream Source Events

        /// <summary>
        /// Each sample takes BitsPerSample / 8 = 2 bytes per channel, so 8000 Hz mono gives a
        /// byteRate of 16000 bytes per second.
        /// </summary>
        public PcmMediaStreamSource(PCMAudioDataContainer container, int sampleRate, int channelCount)
        {
            mentendohang = new MemoryStream();
            this.container = container;

            this.sampleRate = sampleRate;
            this.channelCount = channelCount;

            // PCM specific
            byteRate = sampleRate * channelCount * BitsPerSample / 8;
            blockAlign = (short)(channelCount * BitsPerSample / 8);

        }

        /// <summary>
        /// Called when the MediaStreamSource object is being initialized.
        /// </summary>
        protected override void OpenMediaAsync()
        {
            // Init position
            startPosition = currentPosition = 0;

            // PCM specific
            Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            Dictionary<MediaSourceAttributesKeys, string> sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();
            List<MediaStreamDescription> availableStreams = new List<MediaStreamDescription>();

            // Build WaveFormat
            string formatInHex = "";

            // CodecPrivateData is a WAVEFORMATEX written as hex text. Each field is padded to its
            // width and byte-reversed, so the tag 1 becomes "0100".
            formatInHex += ToLittleEndianString(string.Format("{0:X4}", 1));        // wFormatTag = PCM
            formatInHex += ToLittleEndianString(string.Format("{0:X4}", channelCount));     // nChannels
            formatInHex += ToLittleEndianString(string.Format("{0:X8}", sampleRate));       // nSamplesPerSec
            formatInHex += ToLittleEndianString(string.Format("{0:X8}", byteRate));       // nAvgBytesPerSec
            formatInHex += ToLittleEndianString(string.Format("{0:X4}", blockAlign));       // nBlockAlign
            formatInHex += ToLittleEndianString(string.Format("{0:X4}", BitsPerSample));                             // wBitsPerSample
            formatInHex += ToLittleEndianString(string.Format("{0:X4}", 0));                                                // cbSize

            // Set MediaStreamDescription objects
            // NOTE: The type is for the wave format data type, Audio in this case.
            streamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = formatInHex;
            audioStreamDescription = new MediaStreamDescription(MediaStreamType.Audio, streamAttributes);

            // Add to availableStreams
            availableStreams.Add(audioStreamDescription);

            // Stream attributes (of the whole file)
            sourceAttributes[MediaSourceAttributesKeys.Duration] = "0";
            // Seeks are accepted, but SeekAsync always completes at position 0.
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = "true";

            ReportOpenMediaCompleted(sourceAttributes, availableStreams);
        }

        /// <summary>
        /// Called when MediaElement requests for a specific media sample to be returned.
        /// </summary>
        /// <param name="mediaStreamType">The type of stream to return.</param>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {

            // May block, polling every 10 ms, until a packet arrives or the container goes
            // inactive; null means inactive.
            MemoryStream sampleStream = container.ReadAudioStream();

            // The first else pairs with the inner if. The second handles a null stream, which
            // yields a sample of zero bytes.
            if(sampleStream!=null)
            if (sampleStream.Length == 0)
            {
                // Generate one sample (avg.)
                sampleduration = sampleStream.Capacity;
            }
            else
            {
                sampleduration = sampleStream.Length;
            }
            else
            {
                sampleduration = 0;
            }

            // sampleduration is passed as the byte count of the sample. The duration is fixed at
            // 20 ms (200000 ticks) and the timestamp at 0.
            MediaStreamSample sample = new MediaStreamSample(audioStreamDescription, sampleStream, 0, sampleduration, 0, new TimeSpan(0, 0, 0, 0, 20).Ticks, emptySampleDict);
   
            // 320 bytes is 20 ms of 16-bit mono audio at 8000 Hz: 8000 × 2 × 0.02.
            currentPosition += 320;

            ReportGetSampleCompleted(sample);
        }

        /// <summary>
        /// Called when stream requests seeking.
        /// </summary>
        /// <param name="seekToTime">The seek time.</param>
        protected override void SeekAsync(long seekToTime)
        {
            // PCM specific

            ReportSeekCompleted(0);
        }

        /// <summary>
        /// Closes an opened media file and re-initialize all data.
        /// </summary>
        protected override void CloseMedia()
        {
            // Resets positions so a reopened source starts from 0.
            startPosition = currentPosition = 0;
            audioStreamDescription = null;
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
            throw new NotSupportedException();
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Private PCM Methods

        /// <summary>
        /// Reverses the order of two-character byte pairs in a hex string, so "00001F40" (8000)
        /// becomes "401F0000". An odd length makes Substring throw.
        /// </summary>
        private string ToLittleEndianString(string bigEndianString)
        {
            StringBuilder resultString = new StringBuilder();
            for (int index = 0; index < bigEndianString.Length; index = index + 2)
            {
                resultString.Insert(0, bigEndianString.Substring(index, 2));
            }

            return resultString.ToString();
        }

        #endregion
    }
}
