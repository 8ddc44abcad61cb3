using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media.Codec.Speex.Implementation
{
    /// <summary>
    /// Bits container: holds the native SpeexBits that frames are encoded into and decoded from.
    /// </summary>
    internal class Bits : IDisposable
    {
        private const string SpeexLibrary = "libspeex.so.1";

        [DllImport(SpeexLibrary)] private static extern void speex_bits_init(IntPtr bits);
        [DllImport(SpeexLibrary)] private static extern void speex_bits_destroy(IntPtr bits);
        [DllImport(SpeexLibrary)] private static extern void speex_bits_reset(IntPtr bits);
        [DllImport(SpeexLibrary)] private static extern int speex_bits_nbytes(IntPtr bits);
        [DllImport(SpeexLibrary)] private static extern int speex_bits_write(IntPtr bits, byte[] data, int maxLength);
        [DllImport(SpeexLibrary)] private static extern void speex_bits_read_from(IntPtr bits, byte[] data, int length);
        [DllImport(SpeexLibrary)] private static extern int speex_bits_remaining(IntPtr bits);
        [DllImport(SpeexLibrary)] private static extern void speex_bits_advance(IntPtr bits, int count);

        /// <summary>
        /// Class constructor. The native struct takes 48 bytes on 64-bit; 64 leaves room.
        /// </summary>
        public Bits()
        {
            Pointer = Marshal.AllocHGlobal(64);
            speex_bits_init(Pointer);
        }

        /// <summary>
        /// The native SpeexBits.
        /// </summary>
        public IntPtr Pointer { get; private set; }

        public void Reset()
        {
            speex_bits_reset(Pointer);
        }

        /// <summary>
        /// Gives the bits written so far, padded to whole bytes.
        /// </summary>
        public byte[] Write()
        {
            byte[] data = new byte[speex_bits_nbytes(Pointer)];
            speex_bits_write(Pointer, data, data.Length);
            return data;
        }

        /// <summary>
        /// Takes the data of one or more frames to decode.
        /// </summary>
        public void Read(byte[] data)
        {
            speex_bits_read_from(Pointer, data, data.Length);
        }

        /// <summary>
        /// Skips the padding of the frame before; true while a whole byte is left.
        /// </summary>
        public bool NextFrame()
        {
            int remaining = speex_bits_remaining(Pointer);
            speex_bits_advance(Pointer, remaining % 8);
            return remaining >= 8;
        }

        public void Dispose()
        {
            if (Pointer == IntPtr.Zero) return;
            speex_bits_destroy(Pointer);
            Marshal.FreeHGlobal(Pointer);
            Pointer = IntPtr.Zero;
        }
    }
}
