using System;
using System.IO;
using System.Runtime.InteropServices;
using Ozeki.Media.Codec.Speex.Implementation;
using Ozeki.MediaGateway.Common;

namespace Ozeki.MediaGateway.Audio.Speex
{
    // Speex through the native library, one 20 ms frame at a time.
    internal abstract class CodecSpeexBase : ICodec
    {
        const string Lib = "libspeex.so.1";
        [DllImport(Lib)] static extern IntPtr speex_lib_get_mode(int mode);
        [DllImport(Lib)] static extern IntPtr speex_encoder_init(IntPtr mode);
        [DllImport(Lib)] static extern IntPtr speex_decoder_init(IntPtr mode);
        [DllImport(Lib)] static extern void speex_encoder_destroy(IntPtr st);
        [DllImport(Lib)] static extern void speex_decoder_destroy(IntPtr st);
        [DllImport(Lib)] static extern int speex_encoder_ctl(IntPtr st, int req, ref int v);
        [DllImport(Lib)] static extern int speex_encode_int(IntPtr st, short[] pcm, IntPtr bits);
        [DllImport(Lib)] static extern int speex_decode_int(IntPtr st, IntPtr bits, [Out] short[] pcm);

        readonly IntPtr enc, dec;
        readonly Bits encBits = new Bits(), decBits = new Bits();
        readonly int frame; // samples per frame

        protected CodecSpeexBase(BandMode mode, int quality)
        {
            IntPtr m = speex_lib_get_mode((int)mode);
            enc = speex_encoder_init(m);
            dec = speex_decoder_init(m);
            speex_encoder_ctl(enc, 4, ref quality); // SPEEX_SET_QUALITY
            speex_encoder_ctl(enc, 3, ref frame); // SPEEX_GET_FRAME_SIZE
        }

        ~CodecSpeexBase()
        {
            if (enc == IntPtr.Zero) return;
            speex_encoder_destroy(enc);
            speex_decoder_destroy(dec);
            encBits.Dispose();
            decBits.Dispose();
        }

        public abstract int SampleRate { get; }

        public Data.CodecType CodecType => Data.CodecType.Speex8000;

        // Locking on this also keeps the native state alive during the calls.
        public byte[] Encode(byte[] data)
        {
            lock (this)
            {
                MemoryStream o = new MemoryStream();
                byte[] f = new byte[frame * 2];
                for (int i = 0; i + f.Length <= data.Length; i += f.Length)
                {
                    Buffer.BlockCopy(data, i, f, 0, f.Length);
                    encBits.Reset();
                    speex_encode_int(enc, f.ToShortArray(), encBits.Ptr);
                    byte[] b = encBits.Write();
                    o.Write(b, 0, b.Length);
                }
                return o.ToArray();
            }
        }

        public byte[] Decode(byte[] data)
        {
            lock (this)
            {
                MemoryStream o = new MemoryStream();
                short[] f = new short[frame];
                decBits.Read(data);
                while (decBits.NextFrame() && speex_decode_int(dec, decBits.Ptr, f) == 0)
                {
                    byte[] b = f.ToByteArray();
                    o.Write(b, 0, b.Length);
                }
                return o.ToArray();
            }
        }
    }
}
