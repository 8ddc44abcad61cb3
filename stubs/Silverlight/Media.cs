// Stand-in of the Silverlight runtime's media and devices (System.Windows.Media and friends).
// The devices are plain stand-ins that the host sets up through Silverlight.Devices: the
// microphone plays a WAV file (8 kHz mono 16-bit PCM) in real time and in a loop, the camera
// delivers the frames of a picture, and MediaElement pulls the PCM samples of its
// MediaStreamSource and appends them to the speaker file.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace Silverlight
{
    /// <summary>What the host gives the devices: file paths, and whether the user refuses device access.</summary>
    public static class Devices
    {
        public static string Microphone { get; set; }
        public static string Camera { get; set; }
        public static string Speaker { get; set; }
        public static bool DenyAccess { get; set; }
    }
}

namespace System.Windows.Media
{
    public enum MediaStreamType { Audio, Video }

    public enum MediaStreamAttributeKeys { CodecPrivateData }

    public enum MediaSourceAttributesKeys { CanSeek, Duration }

    public enum MediaSampleAttributeKeys { }

    public enum MediaStreamSourceDiagnosticKind { }

    public class MediaStreamDescription
    {
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            Type = type;
            MediaAttributes = mediaStreamAttributes;
        }

        public MediaStreamType Type { get; }
        public IDictionary<MediaStreamAttributeKeys, string> MediaAttributes { get; }
    }

    public class MediaStreamSample
    {
        /// <summary>
        /// Timestamp, duration and attributes are dropped here, while Silverlight's
        /// MediaStreamSample keeps them as its Timestamp, Duration and Attributes properties.
        /// </summary>
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp, long duration, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            MediaStreamDescription = mediaStreamDescription;
            Stream = stream;
            Offset = offset;
            Count = count;
        }

        public MediaStreamDescription MediaStreamDescription { get; }
        public Stream Stream { get; }
        public long Offset { get; }
        public long Count { get; }
    }

    /// <summary>Its samples are pulled by MediaElement; each Report* hands the answer back to it.</summary>
    public abstract class MediaStreamSource
    {
        internal MediaStreamSample LastSample;

        protected internal abstract void OpenMediaAsync();
        protected internal abstract void GetSampleAsync(MediaStreamType mediaStreamType);
        protected internal abstract void SeekAsync(long seekToTime);
        protected internal abstract void CloseMedia();
        protected internal abstract void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind);
        protected internal abstract void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription);

        /// <summary>
        /// This does nothing in this stub, and MediaElement asks for samples whether or not it was
        /// called. In Silverlight, no sample is requested until this report arrives.
        /// </summary>
        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
        }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample) { LastSample = mediaStreamSample; }

        /// <summary>
        /// This is empty here, and MediaElement never calls SeekAsync. Silverlight calls SeekAsync
        /// after the media opens and waits for this report before asking for samples.
        /// </summary>
        protected void ReportSeekCompleted(long timeSeekedTo)
        {
        }
    }

    public abstract class CaptureDevice
    {
        internal string File;

        public string FriendlyName { get; internal set; }
        public bool IsDefaultDevice { get; internal set; }
    }

    public enum WaveFormatType { Pcm = 1 }

    /// <summary>
    /// These values are fixed at 8 kHz, mono, 16-bit PCM whatever the file holds, whereas
    /// Silverlight lists the formats that the device itself supports.
    /// </summary>
    public class AudioFormat
    {
        public int SamplesPerSecond { get { return 8000; } }
        public int Channels { get { return 1; } }
        public int BitsPerSample { get { return 16; } }
        public WaveFormatType WaveFormat { get { return WaveFormatType.Pcm; } }
    }

    public enum PixelFormatType { Format32bppArgb = 1 }

    public class VideoFormat
    {
        internal VideoFormat(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
        }

        public PixelFormatType PixelFormat { get { return PixelFormatType.Format32bppArgb; } }
        public int PixelWidth { get; }
        public int PixelHeight { get; }
        public float FramesPerSecond { get { return 10; } }
        public int Stride { get { return PixelWidth * 4; } }
    }

    public sealed class AudioCaptureDevice : CaptureDevice
    {
        public ReadOnlyCollection<AudioFormat> SupportedFormats { get; } = new ReadOnlyCollection<AudioFormat>(new[] { new AudioFormat() });
        public AudioFormat DesiredFormat { get; set; }
    }

    public sealed class VideoCaptureDevice : CaptureDevice
    {
    }

    public static class CaptureDeviceConfiguration
    {
        /// <summary>False until the user has allowed access through RequestDeviceAccess.</summary>
        public static bool AllowedDeviceAccess { get; private set; }

        /// <summary>
        /// This answers at once from DenyAccess, with no prompt and from any thread. Silverlight
        /// shows the user a consent dialog and allows the call only from a user-initiated event
        /// such as a click.
        /// </summary>
        public static bool RequestDeviceAccess()
        {
            return AllowedDeviceAccess = !Silverlight.Devices.DenyAccess;
        }

        public static ReadOnlyCollection<AudioCaptureDevice> GetAvailableAudioCaptureDevices()
        {
            string file = Silverlight.Devices.Microphone;
            return new ReadOnlyCollection<AudioCaptureDevice>(file == null ? new AudioCaptureDevice[0]
                : new[] { new AudioCaptureDevice { File = file, FriendlyName = "Microphone (" + Path.GetFileName(file) + ")", IsDefaultDevice = true } });
        }

        public static AudioCaptureDevice GetDefaultAudioCaptureDevice()
        {
            return GetAvailableAudioCaptureDevices().FirstOrDefault();
        }

        public static VideoCaptureDevice GetDefaultVideoCaptureDevice()
        {
            string file = Silverlight.Devices.Camera;
            return file == null ? null : new VideoCaptureDevice { File = file, FriendlyName = "Camera (" + Path.GetFileName(file) + ")", IsDefaultDevice = true };
        }
    }

    public abstract class AudioSink
    {
        CaptureSource source;

        public CaptureSource CaptureSource
        {
            get { return source; }
            set { source = value; value.AudioSinks.Add(this); }
        }

        protected internal abstract void OnCaptureStarted();
        protected internal abstract void OnCaptureStopped();
        protected internal abstract void OnFormatChange(AudioFormat audioFormat);
        protected internal abstract void OnSamples(long sampleTimeInHundredNanoseconds, long sampleDurationInHundredNanoseconds, byte[] sampleData);
    }

    public abstract class VideoSink
    {
        CaptureSource source;

        public CaptureSource CaptureSource
        {
            get { return source; }
            set { source = value; value.VideoSinks.Add(this); }
        }

        protected internal abstract void OnCaptureStarted();
        protected internal abstract void OnCaptureStopped();
        protected internal abstract void OnFormatChange(VideoFormat videoFormat);
        protected internal abstract void OnSample(long sampleTimeInHundredNanoseconds, long frameDurationInHundredNanoseconds, byte[] sampleData);
    }

    public enum CaptureState { Stopped, Started, Failed }

    /// <summary>Runs its devices on a capture thread, in real time, until Stop.</summary>
    public class CaptureSource
    {
        internal readonly List<AudioSink> AudioSinks = new List<AudioSink>();
        internal readonly List<VideoSink> VideoSinks = new List<VideoSink>();
        Thread thread;

        public AudioCaptureDevice AudioCaptureDevice { get; set; }
        public VideoCaptureDevice VideoCaptureDevice { get; set; }
        public CaptureState State { get; private set; }

        public void Start()
        {
            if (!CaptureDeviceConfiguration.AllowedDeviceAccess) throw new UnauthorizedAccessException("Device access is not allowed.");
            if (State == CaptureState.Started) throw new InvalidOperationException("Capture source is not stopped.");
            State = CaptureState.Started;
            thread = new Thread(Capture) { IsBackground = true, Name = "Capture" };
            thread.Start();
        }

        public void Stop()
        {
            State = CaptureState.Stopped;
            if (thread != Thread.CurrentThread) thread?.Join();
        }

        void Capture()
        {
            byte[] pcm = AudioCaptureDevice == null ? null : ReadWaveData(AudioCaptureDevice.File);
            VideoFormat videoFormat = null;
            byte[] frame = VideoCaptureDevice == null ? null : ReadPicture(VideoCaptureDevice.File, out videoFormat);
            foreach (AudioSink sink in AudioSinks) { sink.OnCaptureStarted(); sink.OnFormatChange(AudioCaptureDevice.DesiredFormat ?? AudioCaptureDevice.SupportedFormats[0]); }
            foreach (VideoSink sink in VideoSinks) { sink.OnCaptureStarted(); sink.OnFormatChange(videoFormat); }
            const long audioTicks = 20 * TimeSpan.TicksPerMillisecond, videoTicks = 100 * TimeSpan.TicksPerMillisecond;
            long audioTime = 0, videoTime = 0;
            int position = 0;
            Stopwatch clock = Stopwatch.StartNew();
            while (State == CaptureState.Started)
            {
                if (pcm != null && pcm.Length > 0 && audioTime <= clock.Elapsed.Ticks)
                {
                    byte[] chunk = new byte[320];
                    for (int i = 0; i < chunk.Length; i++, position = (position + 1) % pcm.Length) chunk[i] = pcm[position];
                    foreach (AudioSink sink in AudioSinks) sink.OnSamples(audioTime, audioTicks, chunk);
                    audioTime += audioTicks;
                }
                else if (frame != null && videoTime <= clock.Elapsed.Ticks)
                {
                    foreach (VideoSink sink in VideoSinks) sink.OnSample(videoTime, videoTicks, (byte[])frame.Clone());
                    videoTime += videoTicks;
                }
                else Thread.Sleep(2);
            }
            foreach (AudioSink sink in AudioSinks) sink.OnCaptureStopped();
            foreach (VideoSink sink in VideoSinks) sink.OnCaptureStopped();
        }

        /// <summary>The samples of a WAV file's data chunk.</summary>
        static byte[] ReadWaveData(string file)
        {
            using (BinaryReader reader = new BinaryReader(System.IO.File.OpenRead(file)))
            {
                reader.BaseStream.Position = 12;
                while (true)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "data") return reader.ReadBytes(size);
                    reader.BaseStream.Position += size + (size & 1);
                }
            }
        }

        /// <summary>A picture as 32-bit ARGB rows, top first.</summary>
        static byte[] ReadPicture(string file, out VideoFormat format)
        {
            using (Drawing.Bitmap picture = new Drawing.Bitmap(file))
            {
                format = new VideoFormat(picture.Width, picture.Height);
                Drawing.Imaging.BitmapData data = picture.LockBits(new Drawing.Rectangle(0, 0, picture.Width, picture.Height), Drawing.Imaging.ImageLockMode.ReadOnly, Drawing.Imaging.PixelFormat.Format32bppArgb);
                byte[] bytes = new byte[format.Stride * picture.Height];
                for (int y = 0; y < picture.Height; y++)
                    Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * format.Stride, format.Stride);
                picture.UnlockBits(data);
                return bytes;
            }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }
        public int[] Pixels { get; }
    }
}

namespace System.Windows.Controls
{
    /// <summary>Plays a MediaStreamSource: pulls its samples on a thread of its own and appends them to the speaker file.</summary>
    public sealed class MediaElement : FrameworkElement
    {
        MediaStreamSource source;
        CancellationTokenSource playing;

        /// <summary>
        /// Nothing plays until Play is called, whereas Silverlight's MediaElement, whose AutoPlay
        /// is true by default, starts on its own once the source opens.
        /// </summary>
        public void SetSource(MediaStreamSource mediaStreamSource)
        {
            Stop();
            source = mediaStreamSource;
        }

        public void Play()
        {
            if (playing != null || source == null) return;
            playing = new CancellationTokenSource();
            CancellationToken token = playing.Token;
            MediaStreamSource played = source;
            new Thread(() => Pull(played, token)) { IsBackground = true, Name = "MediaElement" }.Start();
        }

        public void Stop()
        {
            playing?.Cancel();
            playing = null;
        }

        static void Pull(MediaStreamSource played, CancellationToken token)
        {
            played.OpenMediaAsync();
            while (!token.IsCancellationRequested)
            {
                // Only audio samples are requested, whatever streams the source reported, while
                // Silverlight requests samples for each stream it was given.
                played.GetSampleAsync(MediaStreamType.Audio);
                // The sample is read as soon as GetSampleAsync returns, so only a report made
                // within that call counts, and a later report leaves the previous sample in place.
                // Silverlight waits for ReportGetSampleCompleted however late it comes.
                MediaStreamSample sample = played.LastSample;
                // A sample with no stream ends the media.
                if (sample?.Stream == null) break;
                string speaker = Silverlight.Devices.Speaker;
                if (speaker == null || token.IsCancellationRequested) continue;
                byte[] pcm = new byte[sample.Count];
                sample.Stream.Position = sample.Offset;
                sample.Stream.Read(pcm, 0, pcm.Length);
                using (FileStream file = new FileStream(speaker, FileMode.Append))
                    file.Write(pcm, 0, pcm.Length);
            }
            played.CloseMedia();
        }
    }
}
