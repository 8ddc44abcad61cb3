using System;
using System.Linq;
using System.Windows.Media;
using Ozeki.MediaGateway.Log;

namespace Ozeki.MediaGateway
{
    /// <summary>
    /// An audio capture device that gives 8 kHz mono 16-bit PCM, the input of narrowband Speex.
    /// </summary>
    public class Microphone
    {
        private readonly CaptureSource captureSource = new CaptureSource();

        /// <summary>
        /// Raised on the capture thread with each piece of PCM.
        /// </summary>
        internal event EventHandler<GenericEventArgs<byte[]>> DataAvailable;

        private Microphone(AudioCaptureDevice device)
        {
            device.DesiredFormat = device.SupportedFormats.FirstOrDefault(f => f.SamplesPerSecond == 8000 && f.Channels == 1 && f.BitsPerSample == 16);
            captureSource.AudioCaptureDevice = device;
            new MicrophoneSink(this).CaptureSource = captureSource;
        }

        /// <summary>
        /// True when the user allows device access, asking the user when that is not yet known.
        /// </summary>
        public static bool GetPermissionToMicrophone()
        {
            return CaptureDeviceConfiguration.AllowedDeviceAccess || CaptureDeviceConfiguration.RequestDeviceAccess();
        }

        /// <summary>
        /// "default" gives the default device, any other name the device of that friendly name.
        /// </summary>
        /// <returns>The microphone, or null when there is none.</returns>
        public static Microphone GetMicrophone(string name)
        {
            try
            {
                AudioCaptureDevice device = name == "default"
                    ? CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice()
                    : CaptureDeviceConfiguration.GetAvailableAudioCaptureDevices().FirstOrDefault(d => d.FriendlyName == name);
                if (device != null)
                {
                    return new Microphone(device);
                }
                Logger.Instance.LogEvent(LogCodes.MicrophoneNoDetected, name);
            }
            catch (Exception e)
            {
                Logger.Instance.LogEvent(LogCodes.GetMicrophoneFailed, e.Message);
            }
            return null;
        }

        internal void Start()
        {
            try
            {
                captureSource.Start();
            }
            catch (Exception e)
            {
                Logger.Instance.LogEvent(LogCodes.CaptureStartFailed, e.Message);
            }
        }

        internal void Stop()
        {
            captureSource.Stop();
        }

        private class MicrophoneSink : AudioSink
        {
            private readonly Microphone owner;

            public MicrophoneSink(Microphone owner)
            {
                this.owner = owner;
            }

            protected override void OnCaptureStarted()
            {
                Logger.Instance.LogEvent(LogCodes.InAudioCapturingState, "Microphone started");
            }

            protected override void OnCaptureStopped()
            {
                Logger.Instance.LogEvent(LogCodes.InNoCapturingState, "Microphone stopped");
            }

            protected override void OnFormatChange(AudioFormat audioFormat)
            {
                Logger.Instance.LogEvent(LogCodes.TempDebug, "Microphone format: " + audioFormat.SamplesPerSecond + " Hz, " + audioFormat.Channels + " channel(s), " + audioFormat.BitsPerSample + " bits");
            }

            protected override void OnSamples(long sampleTime, long sampleDuration, byte[] sampleData)
            {
                EventHandler<GenericEventArgs<byte[]>> handler = owner.DataAvailable;
                if (handler != null) handler(owner, new GenericEventArgs<byte[]>(sampleData));
            }
        }
    }
}
