/*
 * Three band modes, numbered from zero: Narrow, Wide and UltraWide.
 */
namespace Ozeki.Media.Codec.Speex.Implementation
{
	internal enum BandMode
	{
		Narrow = 0,
		Wide,
		UltraWide,
	}
}
