// Example of the library: captures a few camera frames through MemoryVideoSink and prints each
// frame's size and the format. It does the host's part too: the camera shows the given picture.
using System;
using System.Threading;
using System.Windows.Media;
using Ozeki.MediaGateway.Video;

static class Program
{
    static void Main(string[] args)
    {
        Silverlight.Devices.Camera = args[0];
        CaptureDeviceConfiguration.RequestDeviceAccess();
        CaptureSource source = new CaptureSource { VideoCaptureDevice = CaptureDeviceConfiguration.GetDefaultVideoCaptureDevice() };
        MemoryVideoSink sink = new MemoryVideoSink { CaptureSource = source };
        sink.OnBufferFulfill += (sender, e) => Console.WriteLine("frame of {0} bytes, format {1}x{2} {3} at {4} fps",
            e.Item.Length, sink.Format.PixelWidth, sink.Format.PixelHeight, sink.Format.PixelFormat, sink.Format.FramesPerSecond);
        source.Start();
        Thread.Sleep(350);
        source.Stop();
    }
}
