/*
 * Enums for codec kinds and for the audio or video type of media data.
 */
namespace Ozeki.MediaGateway.Data
{
    public enum CodecType
    {
        PCM, Speex8000, H264, Jpeg, G711Ulaw, Gsm
    }

    public enum DataType
    {
        Audio, Video
    }
}
