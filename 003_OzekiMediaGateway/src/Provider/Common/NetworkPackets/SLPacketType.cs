/*
 * Marks a packet kind with explicit values: Standard is 0x00, SLMedia 0x01.
 */
namespace Ozeki.MediaGateway.Provider.Common.NetworkPackets
{
    public enum SLPacketType
    {
        Standard = 0x00,
        SLMedia = 0x01,
    }
}
