using System;

namespace Ozeki.MediaGateway.Common
{
    /// <summary>
    /// Extension methods used for data type conversion.
    /// </summary>
    static class Converters
    {
        /// <summary>
        /// Converts short to byte array.
        /// </summary>
        /// <param name="array">Input array of short.</param>
        /// <returns>Output array of bytes.</returns>
        public static byte[] ToByteArray(this short[] array)
        {
            // Two bytes per short, copied in the machine's native byte order.
            byte[] byteArray = new byte[array.Length * 2];
            Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);
            return byteArray;
        }

        /// <summary>
        /// Converts byte to short arry.
        /// </summary>
        /// <param name="array">Input byte array.</param>
        /// <returns>Output short array.</returns>
        public static short[] ToShortArray(this byte[] array)
        {
            // An odd length leaves a trailing byte that does not fit the result, and BlockCopy
            // then throws ArgumentException.
            short[] sArray = new short[array.Length / 2];
            Buffer.BlockCopy(array, 0, sArray, 0, array.Length);
            return sArray;
        }
    }
}
