// Stands in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): colours, geometry, paints,
// a canvas that records what is drawn, and bitmaps that keep their size and bytes (no JPEG codec here:
// a bitmap decoded from a file compresses back to its own bytes, a created one to PNG).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(Argb(255, r, g, b).ToArgb())
        {
        }

        public byte A { get { return (byte)(argb >> 24); } }
        public byte R { get { return (byte)(argb >> 16); } }
        public byte G { get { return (byte)(argb >> 8); } }
        public byte B { get { return (byte)argb; } }
        public int ToArgb() { return argb; }

        public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
        public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
        public static Color Transparent { get { return new Color(0); } }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));
        }

        /// <summary>#RRGGBB or #AARRGGBB, as Android parses it.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the hex forms are accepted here, so a colour name such as "red" throws, whereas
            // Android's ParseColor also takes its list of colour names.
            if (string.IsNullOrEmpty(colorString) || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
            {
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
            var value = Convert.ToUInt32(colorString.Substring(1), 16);
            if (colorString.Length == 7)
            {
                value |= 0xFF000000;
            }
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + ((uint)argb).ToString("X8");
        }
    }

    public enum Format
    {
        Translucent = -3,
        Transparent = -2,
        Opaque = -1
    }

    public class Point : Java.Lang.Object
    {
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float Width() { return Right - Left; }
        public float Height() { return Bottom - Top; }
        public bool Contains(float x, float y) { return Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom; }
    }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }

        public Paint(PaintFlags flags)
        {
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
        }

        /// <summary>
        /// An unset Color here is the zero value, fully transparent, while a new Android Paint
        /// starts black.
        /// </summary>
        public Color Color { get; set; }
        /// <summary>
        /// Alpha is kept apart from Color in this stub; on Android, setting Alpha changes the alpha
        /// of the paint's colour, and reading it gives that alpha.
        /// </summary>
        public int Alpha { get; set; } = 255;
        public bool AntiAlias { get; set; }
        public float TextSize { get; set; } = 12;
        public float ShadowRadius { get; private set; }

        /// <summary>A text metric model without fonts: glyphs are 0.55 of the text size wide, ascent 0.93 above and descent 0.24 below the baseline.</summary>
        public float MeasureText(string text) { return (text ?? string.Empty).Length * TextSize * 0.55f; }
        public float Ascent() { return -TextSize * 0.93f; }
        public float Descent() { return TextSize * 0.24f; }

        /// <summary>
        /// Only the radius is stored and the offsets and colour are dropped, whereas Android draws
        /// the shadow with them.
        /// </summary>
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) { ShadowRadius = radius; }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    /// <summary>Nothing is rendered: the canvas keeps a line per drawing call.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }

        public IList<string> Drawn { get; } = new List<string>();

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
            Drawn.Add("roundrect " + rect.Left + "," + rect.Top + "," + rect.Right + "," + rect.Bottom);
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            Drawn.Add("text " + text + " " + x + "," + y);
        }
    }

    public class Matrix : Java.Lang.Object
    {
        // a b / c d: the linear part is all that the bitmap size needs.
        float a = 1, b, c, d = 1;

        public bool PostScale(float sx, float sy) { a *= sx; b *= sx; c *= sy; d *= sy; return true; }
        public bool PostRotate(float degrees) { Concat(Rotation(degrees), true); return true; }
        public bool PreRotate(float degrees) { Concat(Rotation(degrees), false); return true; }

        static float[] Rotation(float degrees)
        {
            var r = degrees * Math.PI / 180;
            float cos = (float)Math.Round(Math.Cos(r), 6), sin = (float)Math.Round(Math.Sin(r), 6);
            return new[] { cos, -sin, sin, cos };
        }

        void Concat(float[] m, bool post)
        {
            float[] x = post ? m : new[] { a, b, c, d }, y = post ? new[] { a, b, c, d } : m;
            a = x[0] * y[0] + x[1] * y[2];
            b = x[0] * y[1] + x[1] * y[3];
            c = x[2] * y[0] + x[3] * y[2];
            d = x[2] * y[1] + x[3] * y[3];
        }

        internal void MapSize(int width, int height, out int w, out int h)
        {
            w = (int)Math.Round(Math.Abs(a * width) + Math.Abs(b * height));
            h = (int)Math.Round(Math.Abs(c * width) + Math.Abs(d * height));
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        readonly byte[] encoded;

        Bitmap(int width, int height, byte[] encoded)
        {
            Width = width;
            Height = height;
            this.encoded = encoded;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        internal static Bitmap FromEncoded(int width, int height, byte[] encoded) { return new Bitmap(width, height, encoded); }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height, null);
        }

        /// <summary>The size follows the matrix; the pixels are not transformed.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // x, y and the bounds of source are not checked, and a size of zero or less becomes 1
            // at the return; Android throws IllegalArgumentException when the region runs past the
            // source or the width or height is not positive.
            int w = width, h = height;
            if (m != null)
            {
                m.MapSize(width, height, out w, out h);
            }
            return new Bitmap(Math.Max(1, w), Math.Max(1, h), source.encoded);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var bytes = encoded ?? Png(Width, Height);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        static byte[] Png(int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (var i = 0; i < height; i++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(Stream s, int v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteInt(s, data.Length);
            var typed = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            Array.Copy(data, 0, typed, 4, data.Length);
            s.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var bt in typed)
            {
                crc ^= bt;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteInt(s, (int)~crc);
        }

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1,
            Webp = 2
        }

        public enum Config
        {
            Argb8888 = 5
        }
    }

    /// <summary>Reads the size of a PNG or JPEG; the pixels stay undecoded.</summary>
    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
            {
                return null;
            }
            return Decode(File.ReadAllBytes(pathName), opts);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, null);
        }

        static Bitmap Decode(byte[] bytes, Options opts)
        {
            int w, h;
            if (!SizeOf(bytes, out w, out h))
            {
                // When decoding fails, Android sets OutWidth and OutHeight to -1; this stub leaves
                // them as they were.
                return null;
            }
            if (opts != null)
            {
                opts.OutWidth = w;
                opts.OutHeight = h;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }
            // InSampleSize is ignored, so the bitmap keeps the full size; Android divides the
            // decoded width and height by the sample size, rounded down to a power of two, when it
            // is above 1.
            return Bitmap.FromEncoded(w, h, bytes);
        }

        static bool SizeOf(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b.Length >= 24 && b[0] == 137 && b[1] == 80 && b[2] == 78 && b[3] == 71)
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                return true;
            }
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
            {
                return false;
            }
            var i = 2;
            while (i + 9 < b.Length)
            {
                if (b[i] != 0xFF)
                {
                    return false;
                }
                var marker = b[i + 1];
                var len = b[i + 2] << 8 | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = b[i + 5] << 8 | b[i + 6];
                    w = b[i + 7] << 8 | b[i + 8];
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}
