using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media.Codec.Speex.Implementation
{
    // Holds a native SpeexBits struct.
    internal class Bits : IDisposable
    {
        const string Lib = "libspeex.so.1";
        [DllImport(Lib)] static extern void speex_bits_init(IntPtr b);
        [DllImport(Lib)] static extern void speex_bits_destroy(IntPtr b);
        [DllImport(Lib)] static extern void speex_bits_reset(IntPtr b);
        [DllImport(Lib)] static extern int speex_bits_nbytes(IntPtr b);
        [DllImport(Lib)] static extern int speex_bits_write(IntPtr b, byte[] d, int max);
        [DllImport(Lib)] static extern void speex_bits_read_from(IntPtr b, byte[] d, int len);
        [DllImport(Lib)] static extern int speex_bits_remaining(IntPtr b);
        [DllImport(Lib)] static extern void speex_bits_advance(IntPtr b, int n);

        // The struct is 48 bytes on 64-bit; 64 leaves room.
        public IntPtr Ptr { get; private set; } = Marshal.AllocHGlobal(64);

        public Bits() { speex_bits_init(Ptr); }

        public void Reset() => speex_bits_reset(Ptr);

        // The packed bits, padded to a whole byte.
        public byte[] Write()
        {
            byte[] d = new byte[speex_bits_nbytes(Ptr)];
            speex_bits_write(Ptr, d, d.Length);
            return d;
        }

        public void Read(byte[] d) => speex_bits_read_from(Ptr, d, d.Length);

        // Skips a frame's padding; true while a whole byte is left.
        public bool NextFrame()
        {
            int r = speex_bits_remaining(Ptr);
            speex_bits_advance(Ptr, r % 8);
            return r >= 8;
        }

        public void Dispose()
        {
            if (Ptr == IntPtr.Zero) return;
            speex_bits_destroy(Ptr);
            Marshal.FreeHGlobal(Ptr);
            Ptr = IntPtr.Zero;
        }
    }
}
