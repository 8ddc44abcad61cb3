/*
 * Converts a WriteableBitmap to a JPEG at quality 95 in a new MemoryStream, using the FluxJpeg
 * encoder. Pixels are split into three channel planes indexed [x, y], and alpha is dropped.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;

using FluxJpeg.Core;
using FluxJpeg.Core.Encoder;

namespace Ozeki.MediaGateway.Video
{
    internal class JpegEncoder
    {
        internal static Stream Encode(WriteableBitmap bmp)
        {
            MemoryStream ms = new MemoryStream();

            try
            {


                int w = bmp.PixelWidth;
                int h = bmp.PixelHeight;

                int[] inPixels;

                inPixels = bmp.Pixels;

                byte[][,] pixels = new byte[3][,];
                pixels[0] = new byte[w, h];
                pixels[1] = new byte[w, h];
                pixels[2] = new byte[w, h];

                // Pixels is row-major, so p advances in step with y, then x; for example, with
                // width 4 the pixel (1,2) is at p 9.
                int p = 0;
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int argb = inPixels[p++];

                        // Each int is ARGB, and casting the shifted value to byte keeps bits
                        // 16-23, 8-15 and 0-7, which discards the top alpha byte.
                        pixels[0][x, y] = (byte)(argb >> 16); // Red a comp.
                        pixels[1][x, y] = (byte)(argb >> 8);  // Green a comp.
                        pixels[2][x, y] = (byte)argb;         // Blue a comp.
                    }
                }
                ColorModel model = new ColorModel { colorspace = ColorSpace.RGB };
                FluxJpeg.Core.Image img = new FluxJpeg.Core.Image(model, pixels);
                FluxJpeg.Core.Encoder.JpegEncoder enc = new FluxJpeg.Core.Encoder.JpegEncoder(img, 95, ms);
                enc.Encode();
                return ms;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
