// Stand-in for the AForge.NET image filters that Picolino's FilterDialog calls
// (Grayscale.CommonAlgorithms.BT709, Sepia, ContrastCorrection, Sharpen, each Apply(Bitmap) giving
// a new Bitmap), written from those calls: plain per-pixel work on 32-bit copies of the image.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// A filter that maps each pixel's colour (blue, green, red; alpha is kept) on its own.
    /// </summary>
    public abstract class PixelFilter
    {
        public Bitmap Apply(Bitmap image)
        {
            var pixels = Pixels.Read(image);
            var result = new byte[pixels.Data.Length];
            Array.Copy(pixels.Data, result, result.Length);
            Process(pixels, result);
            return pixels.Write(result);
        }

        protected virtual void Process(Pixels source, byte[] target)
        {
            for (var i = 0; i < target.Length; i += 4)
            {
                Map(source.Data[i + 2], source.Data[i + 1], source.Data[i], out target[i + 2], out target[i + 1], out target[i]);
            }
        }

        protected virtual void Map(byte r, byte g, byte b, out byte nr, out byte ng, out byte nb)
        {
            nr = r;
            ng = g;
            nb = b;
        }

        protected static byte Clamp(double value)
        {
            return (byte)(value < 0 ? 0 : value > 255 ? 255 : Math.Round(value));
        }
    }

    /// <summary>
    /// The image's pixels as 32-bit BGRA bytes, row after row.
    /// </summary>
    public class Pixels
    {
        public int Width;
        public int Height;
        public byte[] Data;

        public static Pixels Read(Bitmap image)
        {
            var pixels = new Pixels { Width = image.Width, Height = image.Height, Data = new byte[image.Width * image.Height * 4] };
            using (var copy = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(copy)) graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                var bits = copy.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (var y = 0; y < image.Height; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, pixels.Data, y * image.Width * 4, image.Width * 4);
                }
                copy.UnlockBits(bits);
            }
            return pixels;
        }

        public Bitmap Write(byte[] data)
        {
            var result = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            var bits = result.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (var y = 0; y < Height; y++)
            {
                Marshal.Copy(data, y * Width * 4, bits.Scan0 + y * bits.Stride, Width * 4);
            }
            result.UnlockBits(bits);
            return result;
        }
    }

    /// <summary>
    /// Grey from a weighted sum of red, green and blue.
    /// </summary>
    public class Grayscale : PixelFilter
    {
        public static class CommonAlgorithms
        {
            /// <summary>
            /// The ITU-R BT.709 weights.
            /// </summary>
            public static readonly Grayscale BT709 = new Grayscale(0.2125, 0.7154, 0.0721);
        }

        private readonly double _red;
        private readonly double _green;
        private readonly double _blue;

        public Grayscale(double red, double green, double blue)
        {
            _red = red;
            _green = green;
            _blue = blue;
        }

        protected override void Map(byte r, byte g, byte b, out byte nr, out byte ng, out byte nb)
        {
            nr = ng = nb = Clamp(_red * r + _green * g + _blue * b);
        }
    }

    /// <summary>
    /// A warm brown tone.
    /// </summary>
    public class Sepia : PixelFilter
    {
        protected override void Map(byte r, byte g, byte b, out byte nr, out byte ng, out byte nb)
        {
            nr = Clamp(0.393 * r + 0.769 * g + 0.189 * b);
            ng = Clamp(0.349 * r + 0.686 * g + 0.168 * b);
            nb = Clamp(0.272 * r + 0.534 * g + 0.131 * b);
        }
    }

    /// <summary>
    /// Spreads each channel away from the middle grey by the factor's percentage.
    /// </summary>
    public class ContrastCorrection : PixelFilter
    {
        public ContrastCorrection() : this(10)
        {
        }

        public ContrastCorrection(int factor)
        {
            Factor = factor;
        }

        public int Factor { get; set; }

        protected override void Map(byte r, byte g, byte b, out byte nr, out byte ng, out byte nb)
        {
            var k = (100.0 + Factor) / 100.0;
            nr = Clamp((r - 128) * k + 128);
            ng = Clamp((g - 128) * k + 128);
            nb = Clamp((b - 128) * k + 128);
        }
    }

    /// <summary>
    /// Sharpens with the 3x3 kernel 0 -1 0 / -1 5 -1 / 0 -1 0; edge pixels use their nearest neighbours.
    /// </summary>
    public class Sharpen : PixelFilter
    {
        protected override void Process(Pixels source, byte[] target)
        {
            for (var y = 0; y < source.Height; y++)
            {
                for (var x = 0; x < source.Width; x++)
                {
                    for (var c = 0; c < 3; c++)
                    {
                        target[(y * source.Width + x) * 4 + c] = Clamp(5 * At(source, x, y, c) - At(source, x - 1, y, c) - At(source, x + 1, y, c)
                                                                       - At(source, x, y - 1, c) - At(source, x, y + 1, c));
                    }
                }
            }
        }

        private static int At(Pixels pixels, int x, int y, int channel)
        {
            x = Math.Max(0, Math.Min(pixels.Width - 1, x));
            y = Math.Max(0, Math.Min(pixels.Height - 1, y));
            return pixels.Data[(y * pixels.Width + x) * 4 + channel];
        }
    }
}
