/*
 * Encodes 16-bit PCM to Speex and back through native libspeex calls. The constructor creates one
 * encoder state and one decoder state from the band that a subclass passes, and only the finalizer
 * frees them. Encode cuts its input into frames of the size the encoder reports and joins the
 * bytes written for each frame. Decode loads the whole input into the decoder's bits and turns one
 * frame after another into samples. Each direction has its own lock, so an encode can overlap a
 * decode, while two calls in the same direction take turns over their shared native state and
 * bits.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ozeki.Media.Codec.Speex.Implementation;
using Ozeki.MediaGateway.Common;

namespace Ozeki.MediaGateway.Audio.Speex
{
    /// <summary>
    /// Speex codec on the native library: encodes and decodes whole 20 ms frames of 16-bit PCM.
    /// </summary>
    internal abstract class CodecSpeexBase : ICodec
    {
        private const string SpeexLibrary = "libspeex.so.1";
        /// <summary>
        /// Request codes that libspeex defines for speex_encoder_ctl: the quality request reads the
        /// int it points to, and the frame-size request writes into it.
        /// </summary>
        private const int SPEEX_GET_FRAME_SIZE = 3;
        private const int SPEEX_SET_QUALITY = 4;

        [DllImport(SpeexLibrary)] private static extern IntPtr speex_lib_get_mode(int mode);
        [DllImport(SpeexLibrary)] private static extern IntPtr speex_encoder_init(IntPtr mode);
        [DllImport(SpeexLibrary)] private static extern IntPtr speex_decoder_init(IntPtr mode);
        [DllImport(SpeexLibrary)] private static extern void speex_encoder_destroy(IntPtr state);
        [DllImport(SpeexLibrary)] private static extern void speex_decoder_destroy(IntPtr state);
        [DllImport(SpeexLibrary)] private static extern int speex_encoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(SpeexLibrary)] private static extern int speex_encode_int(IntPtr state, short[] samples, IntPtr bits);
        [DllImport(SpeexLibrary)] private static extern int speex_decode_int(IntPtr state, IntPtr bits, [Out] short[] samples);

        private readonly IntPtr encoder;
        private readonly IntPtr decoder;
        private readonly Bits encoderBits = new Bits();
        private readonly Bits decoderBits = new Bits();

        /// <summary>
        /// Samples in one frame.
        /// </summary>
        private readonly int frameSize;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="mode">Band of the codec.</param>
        /// <param name="quality">Encoding quality, 0 to 10.</param>
        protected CodecSpeexBase(BandMode mode, int quality)
        {
            // The BandMode value goes to libspeex as its mode index, so the enum's numbers must
            // match the library's modes.
            IntPtr speexMode = speex_lib_get_mode((int)mode);
            encoder = speex_encoder_init(speexMode);
            decoder = speex_decoder_init(speexMode);
            speex_encoder_ctl(encoder, SPEEX_SET_QUALITY, ref quality);
            // frameSize, counted in 16-bit samples, comes only from this call and sizes every
            // frame in Encode and Decode; the decoder shares it because both states come from the
            // same mode.
            speex_encoder_ctl(encoder, SPEEX_GET_FRAME_SIZE, ref frameSize);
        }

        /// <summary>
        /// The native states are freed only here, when the object is finalized.
        /// </summary>
        ~CodecSpeexBase()
        {
            speex_encoder_destroy(encoder);
            speex_decoder_destroy(decoder);
            encoderBits.Dispose();
            decoderBits.Dispose();
        }

        /// <summary>
        /// Sample rate used by the codec.
        /// </summary>
        public abstract int SampleRate { get; }

        public Data.CodecType CodecType
        {
            get { return Data.CodecType.Speex8000; }
        }

        /// <summary>
        /// Encodes each whole frame of the PCM; a partial frame at the end is left out.
        /// </summary>
        public byte[] Encode(byte[] data)
        {
            lock (encoderBits)
            {
                MemoryStream encoded = new MemoryStream();
                // Each sample is two bytes. With a frame size of 160, frames are 320 bytes, so 700
                // bytes of input give two frames and the last 60 bytes are not encoded.
                byte[] frame = new byte[frameSize * 2];
                for (int offset = 0; offset + frame.Length <= data.Length; offset += frame.Length)
                {
                    Buffer.BlockCopy(data, offset, frame, 0, frame.Length);
                    // The bits are cleared before each frame, so each Write gives that frame's
                    // output alone, and the result is those outputs back to back.
                    encoderBits.Reset();
                    speex_encode_int(encoder, frame.ToShortArray(), encoderBits.Pointer);
                    byte[] bytes = encoderBits.Write();
                    encoded.Write(bytes, 0, bytes.Length);
                }
                return encoded.ToArray();
            }
        }

        /// <summary>
        /// Decodes every frame of the data to PCM.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            lock (decoderBits)
            {
                MemoryStream decoded = new MemoryStream();
                short[] samples = new short[frameSize];
                decoderBits.Read(data);
                // NextFrame is checked first, so decoding runs only while a frame remains. A
                // non-zero result from speex_decode_int, which libspeex gives for end of stream or
                // corrupt data, ends the loop and keeps what was decoded so far.
                while (decoderBits.NextFrame() && speex_decode_int(decoder, decoderBits.Pointer, samples) == 0)
                {
                    byte[] bytes = samples.ToByteArray();
                    decoded.Write(bytes, 0, bytes.Length);
                }
                return decoded.ToArray();
            }
        }
    }
}
