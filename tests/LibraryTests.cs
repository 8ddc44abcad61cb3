/*
 * Tests that check the library's rules one at a time, then run a whole call between two phone
 * programs. Tone produces a 440 Hz test signal, and Frequency measures the pitch of audio coming
 * back, so the codec test and the call test can compare pitch instead of exact bytes. Some tests
 * call private members by reflection to inspect a stream description. The socket, camera and call
 * tests rely on real threads, ports and files, so their sleeps and polling loops set the timing
 * that the assertions depend on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using Ozeki.MediaGateway;
using Ozeki.MediaGateway.Audio;
using Ozeki.MediaGateway.Audio.Speex;
using Ozeki.MediaGateway.Client;
using Ozeki.MediaGateway.Common;
using Ozeki.MediaGateway.SilverlightService;
using Ozeki.MediaGateway.SocketClient;
using Ozeki.MediaGateway.Video;
using Xunit;

namespace Tests
{
    /// <summary>The rules of 003 that the phones' jobs rest on.</summary>
    public class LibraryTests
    {
        /// <summary>A Client whose method the gateway calls back.</summary>
        public class Recorder
        {
            public readonly List<StreamState> States = new List<StreamState>();

            public void OnStreamState(StreamState state) { States.Add(state); }
        }

        /// <summary>16-bit mono PCM of a 440 Hz tone at 8 kHz.</summary>
        public static byte[] Tone(double seconds)
        {
            // Sample i is 8000·sin(2π·440·i/8000), a 440 Hz sine with peak 8000, well inside the
            // short range. One second gives 8000 samples.
            return Enumerable.Range(0, (int)(8000 * seconds)).Select(i => (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 8000))).ToArray().ToByteArray();
        }

        /// <summary>The main frequency of 8 kHz 16-bit PCM, from its zero crossings.</summary>
        public static double Frequency(byte[] pcm)
        {
            short[] samples = pcm.ToShortArray();
            // Pairs each sample with the next and counts sign changes, treating zero as
            // non-negative. A sine changes sign twice per cycle.
            int crossings = samples.Zip(samples.Skip(1), (a, b) => (a < 0) != (b < 0)).Count(c => c);
            // Crossings divided by two gives cycles, and samples divided by 8000 gives seconds.
            // For example, one second of the 440 Hz tone has about 880 crossings, so 880 / 2 / 1 =
            // 440.
            return crossings / 2.0 / (samples.Length / 8000.0);
        }

        [Fact]
        public void ParamsToTheServiceTurnEnumsIntoIntsAndKeepNullsInAsObjectArrays()
        {
            AsObject item = new AsObject { { "key", "value" } };
            object[] converted = ParamConverter.ConvertParamsC2S(new object[] { StreamState.StreamClosed, new[] { null, item }, "text" });
            // In the client-to-server direction the enum comes out as its integer (7 for
            // StreamClosed), and the AsObject array becomes an InternalAsObject array whose null
            // slot stays null.
            Assert.Equal(7, converted[0]);
            InternalAsObject[] array = (InternalAsObject[])converted[1];
            Assert.Null(array[0]);
            Assert.Equal("value", array[1].Properties.Single(p => p.Key == "key").Value);
            Assert.Equal("text", converted[2]);
            // Converting back from server to client restores AsObject values and keeps the null at
            // its position in the array.
            object[] back = ParamConverter.ConvertParamsS2C(new object[] { new[] { array[1], null } });
            AsObject[] objects = (AsObject[])back[0];
            Assert.Equal("value", objects[0]["key"]);
            Assert.Null(objects[1]);
        }

        [Fact]
        public void CallbacksReachTheClientsMethodWithItsEnumOrAreLoggedAndSkipped()
        {
            MediaConnection connection = new MediaConnection("localhost:1/SIPGateway", 1000);
            ServiceCallback callback = new ServiceCallback(connection);
            // While the connection has no Client, a callback is only logged as an error.
            string log = UI.Capture(() => callback.MethodInvokedOnConnection("OnStreamState", new object[] { 1 }));
            Assert.Contains("ERROR_MediaConnectionInvokeMethodNoClient", log);
            Recorder recorder = new Recorder();
            connection.Client = recorder;
            log = UI.Capture(() =>
            {
                // A missing method and an argument that cannot become a StreamState are each
                // logged and skipped. The integer 1 is converted to the enum and reaches Recorder.
                callback.MethodInvokedOnConnection("OnMissing", new object[0]);
                callback.MethodInvokedOnConnection("OnStreamState", new object[] { "text" });
                callback.MethodInvokedOnConnection("OnStreamState", new object[] { 1 });
            });
            // Splitting on the error key gives one more piece than there are occurrences, so
            // subtracting one counts them, which must be two here.
            Assert.Equal(2, log.Split(new[] { "ERROR_MediaConnectionIvokeMethodParamMismatch" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(new[] { StreamState.PlayingFailed }, recorder.States.ToArray());
        }

        [Fact]
        public void GatewayConnectionStatesMapToTheConnectionsStateAfterTheTrialNotice()
        {
            MediaConnection connection = new MediaConnection("localhost:1/SIPGateway", 1000);
            ServiceCallback callback = new ServiceCallback(connection);
            List<ConnectionState> states = new List<ConnectionState>();
            connection.ConnectionStateChanged += (sender, e) => states.Add(e.Item);
            string output = UI.Capture(() =>
            {
                // Replays every MConnectionState value in declaration order. The assertion expects
                // four events: the first two map to Success and the last two to Failed.
                foreach (MConnectionState state in Enum.GetValues(typeof(MConnectionState)))
                    callback.ConnectionStateChanged(state);
            });
            Assert.Equal(new[] { ConnectionState.Success, ConnectionState.Success, ConnectionState.Failed, ConnectionState.Failed }, states.ToArray());
            // The trial notice is expected in the captured output as an opened child window.
            Assert.Contains("ChildWindow opened: ", output);
        }

        [Fact]
        public void SpeexRoundTripKeepsATone()
        {
            CodecSpeexNarrowband codec = new CodecSpeexNarrowband();
            byte[] tone = Tone(1);
            // Decoding uses a fresh codec instance, so the round trip cannot depend on state
            // shared with the encoder. The first 1600 bytes (0.1 s of 8 kHz 16-bit audio) are left
            // out of the measurement so the decoder's start does not count.
            byte[] decoded = new CodecSpeexNarrowband().Decode(codec.Encode(tone));
            Assert.Equal(tone.Length, decoded.Length);
            Assert.InRange(Frequency(decoded.Skip(1600).ToArray()), 430, 450);
        }

        [Fact]
        public void AudioContainerKeepsTheNewest41PacketsAndGivesNullOnceInactive()
        {
            PCMAudioDataContainer container = new PCMAudioDataContainer();
            // Writes 50 one-byte packets holding the values 0 to 49. Keeping only the newest 41
            // drops 0 to 8, so the first byte read must be 9.
            for (byte i = 0; i < 50; i++) container.WriteAudioStream(new[] { i });
            container.IsActive = true;
            Assert.Equal(9, container.ReadAudioStream().ReadByte());
            // Once IsActive is false, reading gives null even though packets are still held.
            container.IsActive = false;
            Assert.Null(container.ReadAudioStream());
        }

        [Fact]
        public void PcmStreamSourceDescribesItsWaveFormat()
        {
            PcmMediaStreamSource source = new PcmMediaStreamSource(new PCMAudioDataContainer(), 8000, 1);
            // OpenMediaAsync is not public, so it is invoked by reflection, and the description it
            // builds is then read from a private field.
            typeof(PcmMediaStreamSource).GetMethod("OpenMediaAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(source, null);
            MediaStreamDescription description = (MediaStreamDescription)typeof(PcmMediaStreamSource).GetField("audioStreamDescription", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
            // tag 1, 1 channel, 8000 Hz, 16000 bytes/s, block align 2, 16 bits, no extra bytes
            Assert.Equal("0100" + "0100" + "401F0000" + "803E0000" + "0200" + "1000" + "0000", description.MediaAttributes[MediaStreamAttributeKeys.CodecPrivateData]);
        }

        [Fact]
        public void MemoryVideoSinkPassesTheCamerasFramesAndFormatOn()
        {
            string picture = Path.GetTempFileName();
            // A 5×3 PNG serves as the camera picture, so every frame should be 5·3 pixels of 4
            // bytes, which is 60 bytes.
            using (Bitmap bitmap = new Bitmap(5, 3)) bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
            Silverlight.Devices.Camera = picture;
            CaptureDeviceConfiguration.RequestDeviceAccess();
            CaptureSource source = new CaptureSource { VideoCaptureDevice = CaptureDeviceConfiguration.GetDefaultVideoCaptureDevice() };
            MemoryVideoSink sink = new MemoryVideoSink { CaptureSource = source };
            List<int> frames = new List<int>();
            sink.OnBufferFulfill += (sender, e) => frames.Add(e.Item.Length);
            source.Start();
            // Frames are collected for half a second before capture stops.
            Thread.Sleep(500);
            source.Stop();
            Assert.NotEmpty(frames);
            Assert.All(frames, length => Assert.Equal(5 * 3 * 4, length));
            Assert.Equal(5, sink.Format.PixelWidth);
            Assert.Equal(3, sink.Format.PixelHeight);
        }

        [Fact]
        public void MediaSocketRaisesChunksOneAtATimeInOrder()
        {
            // Port 0 lets the operating system pick a free port, which the connect address below
            // is derived from.
            TcpListener gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            SocketCommunicator socket = new SocketCommunicator("client");
            List<string> events = new List<string>();
            socket.MediaReceivedOnSocket += (sender, e) =>
            {
                lock (events) events.Add("start " + e.Item[0]);
                // The first chunk's handler sleeps 500 ms. The second byte arrives 200 ms after
                // the first, so if handlers overlapped, "start 2" would come before "end 1".
                if (e.Item[0] == 1) Thread.Sleep(500);
                lock (events) events.Add("end " + e.Item[0]);
            };
            // The media socket is on the port after the gateway's.
            socket.Connect("localhost:" + (((IPEndPoint)gateway.LocalEndpoint).Port - 1) + "/SIPGateway");
            using (TcpClient media = gateway.AcceptTcpClient())
            {
                Thread.Sleep(200);
                media.GetStream().WriteByte(1);
                Thread.Sleep(200);
                media.GetStream().WriteByte(2);
                // Waits long enough for the 500 ms handler and the second chunk to finish before
                // the connection closes.
                Thread.Sleep(800);
            }
            gateway.Stop();
            lock (events) Assert.Equal(new[] { "start 1", "end 1", "start 2", "end 2" }, events.ToArray());
        }

        [Fact]
        public void CallAudioCrossesFromOnePhoneToTheOther()
        {
            string wave = Path.GetTempFileName(), speaker = Path.GetTempFileName();
            byte[] tone = Tone(2);
            using (BinaryWriter writer = new BinaryWriter(File.Create(wave)))
            {
                // Writes a standard 44-byte PCM WAV header. The RIFF size is 36 plus the data
                // length, and the fmt chunk is 16 bytes: format 1, mono, 8000 Hz, 16000 bytes/s,
                // block align 2, 16 bits.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + tone.Length); writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
                writer.Write("data".ToCharArray()); writer.Write(tone.Length); writer.Write(tone);
            }
            // Removes the empty temp file so that the wait loop below only sees a file the
            // listener created.
            File.Delete(speaker);
            using (new Gateway())
            using (Phone listener = Phone.Start("Webphone.dll", "--speaker " + speaker))
            using (Phone talker = Phone.Start("SilverlightSIPClient.dll", "--mic " + wave))
            {
                listener.Expect("txtBClientID", "1000");
                talker.Expect("TBlockUserName", "1001");
                // The talker keys the listener's ID, 1000, digit by digit and then presses "Pick
                // up". The listener answers with "Call" once it reports the incoming call.
                talker.Send("click 1", "click 0", "click 0", "click 0", "click Pick up");
                listener.Expect("txtboxInfo", "Call received from 1001");
                listener.Send("click Call");
                // Polls up to 100 × 100 ms (10 s) until the speaker file holds 24000 bytes, which
                // is 1.5 s of 8 kHz 16-bit audio.
                for (int i = 0; i < 100 && (!File.Exists(speaker) || new FileInfo(speaker).Length < 24000); i++) Thread.Sleep(100);
                listener.Send("click Stop");
                listener.Expect("txtboxInfo", "Completed");
                Thread.Sleep(300);
                byte[] heard = File.ReadAllBytes(speaker);
                // The file must not grow during the second after "Completed", so no audio is
                // written once the call has ended.
                Thread.Sleep(1000);
                Assert.Equal(heard.Length, new FileInfo(speaker).Length);
                // Skips the first 3200 bytes (0.2 s). The range is wider than in the codec test to
                // allow for the whole path of the call.
                Assert.InRange(Frequency(heard.Skip(3200).ToArray()), 420, 460);
            }
        }
    }
}
