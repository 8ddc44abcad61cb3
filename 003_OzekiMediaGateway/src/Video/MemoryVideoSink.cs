/*
 * Video sink that hands each captured sample's bytes to OnBufferFulfill subscribers and keeps the
 * most recently reported format. A new, empty MemoryStream goes into VideoStream each time capture
 * starts, but samples are never written to it.
 */
using System;
using System.IO;
using System.Windows.Media;


namespace Ozeki.MediaGateway.Video
{
    public class MemoryVideoSink : VideoSink
    {
        #region Variable

        public event EventHandler<GenericEventArgs<byte[]>> OnBufferFulfill;

        #endregion

        #region Properties

        public Stream VideoStream { get; private set; }

        /// <summary>Gets or sets the video format.</summary>
        public VideoFormat Format { get; set; }        

        #endregion

        #region OnCaptureStarted

        protected override void OnCaptureStarted()
        {
            VideoStream = new MemoryStream();
        }

        #endregion

        #region OnCaptureStopped

        protected override void OnCaptureStopped()
        {

        }

        #endregion

        #region OnFormatChange

        protected override void OnFormatChange(VideoFormat videoFormat)
        {
            // Overwritten on every change, so Format always holds the latest format reported.
            Format = videoFormat;
        }

        #endregion

        #region OnSample

        protected override void OnSample(long sampleTime, long frameDuration, byte[] sampleData)
        {
            // If nothing is subscribed, the sample is simply dropped.
            if (OnBufferFulfill != null)
            {
                OnBufferFulfill(this, new GenericEventArgs<byte[]>(sampleData));
            }            
        }

        #endregion

    }
}
