// Stand-in for Aspose.Imaging, the paid image library. The real one loads and saves images in many
// formats and draws on them (text with real fonts, shapes, brushes). This stand-in keeps only the
// members the program calls: it loads and saves images through ImageSharp (PNG, JPEG, BMP, GIF,
// TIFF), and drawing a string renders no glyphs: it paints a band of the brush's colour where the
// text goes (text length * size * 0.6 wide, size high, clipped to the image).
using Aspose.Imaging.Brushes;
using Aspose.Imaging.ImageOptions;
using Aspose.StandIn;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.PixelFormats;
using SharpImage = SixLabors.ImageSharp.Image;

namespace Aspose.Imaging
{
    /// <summary>An image held in memory; Save() writes it back to the file it was loaded from.</summary>
    public sealed class Image : IDisposable
    {
        private readonly SixLabors.ImageSharp.Image<Rgba32> pixels;
        private readonly IImageFormat format;
        private readonly string path;

        private Image(byte[] data, string path)
        {
            pixels = SharpImage.Load<Rgba32>(data, out format);
            this.path = path;
        }

        public int Width => pixels.Width;

        public int Height => pixels.Height;

        public static Image Load(string filePath) => new Image(File.ReadAllBytes(filePath), filePath);

        /// <summary>Reads from the stream's current position; such an image can only be saved to a path.</summary>
        public static Image Load(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new Image(copy.ToArray(), null);
        }

        /// <summary>Saves over the file the image was loaded from, in that file's format.</summary>
        public void Save()
        {
            using FileStream output = File.Create(path);
            SixLabors.ImageSharp.ImageExtensions.Save(pixels, output, format);
        }

        public void Save(string filePath, ImageOptionsBase options)
        {
            using FileStream output = File.Create(filePath);
            pixels.Save(output, PageImage.Encoder(options.Format));
        }

        public void Dispose() => pixels.Dispose();

        internal void Fill(int x, int y, int width, int height, Color color)
        {
            var colour = new Rgba32(color.R, color.G, color.B);
            for (int row = Math.Max(0, y); row < Math.Min(Height, y + height); row++)
            {
                for (int column = Math.Max(0, x); column < Math.Min(Width, x + width); column++)
                {
                    pixels[column, row] = colour;
                }
            }
        }
    }

    public sealed class Graphics
    {
        private readonly Image image;

        public Graphics(Image sourceImage)
        {
            image = sourceImage;
        }

        /// <summary>Paints a band of the brush's colour where the text goes (no glyphs).</summary>
        public void DrawString(string s, Font font, SolidBrush brush, PointF point)
        {
            int width = (int)Math.Ceiling(s.Length * font.Size * 0.6);
            int height = (int)Math.Ceiling(font.Size);
            image.Fill((int)Math.Floor(point.X), (int)Math.Floor(point.Y), width, height, brush.Color);
        }
    }

    public sealed class Font
    {
        public Font(string familyName, float emSize)
        {
            Size = emSize;
        }

        internal float Size { get; }
    }

    public readonly struct Color
    {
        private Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public static Color Gray => new Color(128, 128, 128);

        internal byte R { get; }

        internal byte G { get; }

        internal byte B { get; }
    }

    public readonly struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        internal float X { get; }

        internal float Y { get; }
    }
}

namespace Aspose.Imaging.Brushes
{
    public sealed class SolidBrush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }
}

namespace Aspose.Imaging.FileFormats.Tiff.Enums
{
    public enum TiffExpectedFormat
    {
        Default
    }
}

namespace Aspose.Imaging.ImageOptions
{
    /// <summary>The format an image is saved in.</summary>
    public abstract class ImageOptionsBase
    {
        internal ImageOptionsBase()
        {
        }

        internal abstract PageImageFormat Format { get; }
    }

    public sealed class PngOptions : ImageOptionsBase
    {
        internal override PageImageFormat Format => PageImageFormat.Png;
    }

    public sealed class JpegOptions : ImageOptionsBase
    {
        internal override PageImageFormat Format => PageImageFormat.Jpeg;
    }

    public sealed class BmpOptions : ImageOptionsBase
    {
        internal override PageImageFormat Format => PageImageFormat.Bmp;
    }

    public sealed class GifOptions : ImageOptionsBase
    {
        internal override PageImageFormat Format => PageImageFormat.Gif;
    }

    public sealed class TiffOptions : ImageOptionsBase
    {
        public TiffOptions(FileFormats.Tiff.Enums.TiffExpectedFormat expectedFormat)
        {
        }

        internal override PageImageFormat Format => PageImageFormat.Tiff;
    }
}
