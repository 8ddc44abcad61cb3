// Small replacement of the FluxJpeg library that writes JPEG through System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FluxJpeg.Core
{
    public enum ColorSpace { RGB }

    public struct ColorModel { public ColorSpace colorspace; }

    public class Image
    {
        internal readonly byte[][,] Raster; // R, G, B planes indexed [x, y]

        /// <summary>
        /// The color model is dropped here, unlike FluxJpeg's Image, which keeps it; the encoder
        /// always reads the raster as three colour planes.
        /// </summary>
        public Image(ColorModel model, byte[][,] raster) { Raster = raster; }
    }
}

namespace FluxJpeg.Core.Encoder
{
    public class JpegEncoder
    {
        readonly Image image;
        readonly int quality;
        readonly Stream output;

        public JpegEncoder(Image image, int quality, Stream outStream)
        {
            this.image = image;
            this.quality = quality;
            output = outStream;
        }

        public void Encode()
        {
            byte[][,] r = image.Raster;
            int w = r[0].GetLength(0), h = r[0].GetLength(1);
            using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
            using (EncoderParameters ps = new EncoderParameters(1))
            {
                BitmapData d = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, bmp.PixelFormat);
                byte[] row = new byte[w * 3];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++) // stored as B, G, R
                    {
                        row[3 * x] = r[2][x, y];
                        row[3 * x + 1] = r[1][x, y];
                        row[3 * x + 2] = r[0][x, y];
                    }
                    Marshal.Copy(row, 0, d.Scan0 + y * d.Stride, row.Length);
                }
                bmp.UnlockBits(d);
                ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                bmp.Save(output, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), ps);
            }
        }
    }
}
