/*
 * Declares a codec's type and two byte-array-to-byte-array conversions, Encode and Decode.
 */
namespace Ozeki.MediaGateway.Audio
{
    internal interface ICodec
    {
        Data.CodecType CodecType { get; }
		byte[] Encode(byte[] data);
		byte[] Decode(byte[] data);
    }
}
