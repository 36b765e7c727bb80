// Stand-in for Android.Graphics: Color, Drawable; Bitmap, BitmapFactory, Canvas, Paint and Matrix
// hand on to Mono's System.Drawing.
using System;
using System.Globalization;
using System.Linq;

namespace Android.Graphics
{
    /// <summary>An ARGB colour (mutable, as the binding's struct).</summary>
    public partial struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static implicit operator int(Color color)
        {
            return color.ToArgb();
        }

        public static Color Black
        {
            get { return new Color(unchecked((int)0xFF000000)); }
        }

        public static Color Green
        {
            get { return new Color(unchecked((int)0xFF00FF00)); }
        }

        public static Color Red
        {
            get { return new Color(unchecked((int)0xFFFF0000)); }
        }

        public static Color White
        {
            get { return new Color(unchecked((int)0xFFFFFFFF)); }
        }

        public static Color Yellow
        {
            get { return new Color(unchecked((int)0xFFFFFF00)); }
        }

        /// <summary>#RRGGBB or #AARRGGBB, or a colour name (red, blue, ...).</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString.StartsWith("#"))
            {
                // Hex digits that do not parse throw FormatException from uint.Parse here, not the
                // IllegalArgumentException that Android throws.
                uint v = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
                if (colorString.Length == 7)
                    v |= 0xFF000000;
                else if (colorString.Length != 9)
                    throw new ArgumentException("Unknown color");
                return new Color(unchecked((int)v));
            }
            // Android accepts only a short list of colour names, but here any System.Drawing known
            // colour name is accepted, and shared names can differ in value: "green" gives
            // 0xFF008000 here but 0xFF00FF00 on Android, and "gray" gives 0xFF808080 here but
            // 0xFF888888 on Android.
            var named = System.Drawing.Color.FromName(colorString);
            if (!named.IsKnownColor)
                throw new ArgumentException("Unknown color");
            return new Color(named.ToArgb());
        }

        public override string ToString()
        {
            return "#" + ToArgb().ToString("X8");
        }
    }
}

namespace Android.Graphics
{
    /// <summary>A picture in memory: a System.Drawing bitmap (32 bpp ARGB). Decoded bitmaps are
    /// immutable, copies asked mutable and new ones are mutable, as on Android.</summary>
    public sealed partial class Bitmap : Java.Lang.Object
    {
        internal System.Drawing.Bitmap image;
        internal bool mutable;

        internal Bitmap(System.Drawing.Bitmap image, bool mutable)
        {
            this.image = image;
            this.mutable = mutable;
        }

        internal System.Drawing.Bitmap Image
        {
            get
            {
                // Every member that goes through Image throws once the bitmap is recycled, while
                // on Android Width and Height still return the size after Recycle and log a
                // warning.
                if (image == null)
                    throw new Java.Lang.IllegalStateException("Can't call this method on a recycled bitmap");
                return image;
            }
        }

        public int Width
        {
            get { return Image.Width; }
        }

        public int Height
        {
            get { return Image.Height; }
        }

        public int ByteCount
        {
            get { return Width * Height * 4; }
        }

        public void Recycle()
        {
            image?.Dispose();
            image = null;
        }

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            if (format == CompressFormat.Png)
            {
                Image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return true;
            }
            var codec = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
            var parameters = new System.Drawing.Imaging.EncoderParameters(1);
            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            Image.Save(stream, codec, parameters);
            return true;
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            return new Bitmap(Image.Clone(new System.Drawing.Rectangle(0, 0, Width, Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb), isMutable);
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb), true);
        }

        /// <summary>The part (x, y, width, height) of source through the matrix; the same bitmap when
        /// that is all of an immutable source unchanged.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
            bool identity = m == null || m.matrix.IsIdentity;
            if (!source.mutable && x == 0 && y == 0 && width == source.Width && height == source.Height && identity)
                return source;
            var corners = new[] { new System.Drawing.PointF(0, 0), new System.Drawing.PointF(width, 0), new System.Drawing.PointF(0, height), new System.Drawing.PointF(width, height) };
            if (!identity)
                m.matrix.TransformPoints(corners);
            float left = corners.Min(p => p.X), top = corners.Min(p => p.Y);
            int w = (int)System.Math.Floor(corners.Max(p => p.X) - left + 0.5f);
            int h = (int)System.Math.Floor(corners.Max(p => p.Y) - top + 0.5f);
            var result = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(result))
            {
                g.InterpolationMode = filter ? System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear : System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                g.TranslateTransform(-left, -top);
                if (!identity)
                    g.MultiplyTransform(m.matrix, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                g.DrawImage(source.Image, new System.Drawing.Rectangle(0, 0, width, height), new System.Drawing.Rectangle(x, y, width, height), System.Drawing.GraphicsUnit.Pixel);
            }
            return new Bitmap(result, source.mutable);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var m = new Matrix();
            if (dstWidth != src.Width || dstHeight != src.Height)
                m.matrix.Scale((float)dstWidth / src.Width, (float)dstHeight / src.Height);
            return CreateBitmap(src, 0, 0, src.Width, src.Height, m, filter);
        }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            var data = Image.LockBits(new System.Drawing.Rectangle(x, y, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                for (int row = 0; row < height; row++)
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + row * data.Stride, pixels, offset + row * stride, width);
            }
            finally
            {
                Image.UnlockBits(data);
            }
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            if (!mutable)
                throw new Java.Lang.IllegalStateException("Bitmap is immutable");
            var data = Image.LockBits(new System.Drawing.Rectangle(x, y, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                for (int row = 0; row < height; row++)
                    System.Runtime.InteropServices.Marshal.Copy(pixels, offset + row * stride, data.Scan0 + row * data.Stride, width);
            }
            finally
            {
                Image.UnlockBits(data);
            }
        }

        public sealed partial class CompressFormat : Java.Lang.Object
        {
            CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();

            public static CompressFormat Png { get; } = new CompressFormat();
        }

        public sealed partial class Config : Java.Lang.Object
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    /// <summary>Decodes JPEG, PNG, GIF and BMP through System.Drawing; null when the data is no picture.</summary>
    public partial class BitmapFactory : Java.Lang.Object
    {
        public partial class Options : Java.Lang.Object
        {
            /// <summary>
            /// DecodeByteArray reads only InSampleSize and InJustDecodeBounds, so decoded bitmaps
            /// are always 32 bpp ARGB whatever InPreferredConfig, InDither or InScaled ask, unlike
            /// Android.
            /// </summary>
            public bool InDither { get; set; }

            public bool InJustDecodeBounds { get; set; }

            public Bitmap.Config InPreferredConfig { get; set; }

            public int InSampleSize { get; set; }

            public bool InScaled { get; set; }

            public int OutHeight { get; set; }

            public int OutWidth { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            byte[] data;
            try
            {
                // Only IOException is caught here, so an UnauthorizedAccessException (a directory
                // or an unreadable file) escapes, while Android's decodeFile logs any exception
                // and returns null.
                data = System.IO.File.ReadAllBytes(pathName);
            }
            catch (System.IO.IOException e)
            {
                StandIn.Device.Log('E', "BitmapFactory", "Unable to decode stream: " + e.Message);
                return null;
            }
            return DecodeByteArray(data, 0, data.Length, opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return DecodeByteArray(data, offset, length, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            System.Drawing.Image decoded;
            try
            {
                decoded = System.Drawing.Image.FromStream(new System.IO.MemoryStream(data, offset, length));
            }
            catch (ArgumentException)
            {
                if (opts != null)
                    opts.OutWidth = opts.OutHeight = -1;
                return null;
            }
            using (decoded)
            {
                int sample = 1;
                if (opts != null && opts.InSampleSize > 1)
                    while (sample * 2 <= opts.InSampleSize)
                        sample *= 2;
                int w = (decoded.Width + sample - 1) / sample;
                int h = (decoded.Height + sample - 1) / sample;
                if (opts != null)
                {
                    opts.OutWidth = w;
                    opts.OutHeight = h;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                var image = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var g = System.Drawing.Graphics.FromImage(image))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                    g.DrawImage(decoded, new System.Drawing.Rectangle(0, 0, w, h));
                }
                return new Bitmap(image, false);
            }
        }
    }

    public partial class Matrix : Java.Lang.Object
    {
        internal readonly System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();

        public Matrix()
        {
        }

        public virtual bool PostScale(float sx, float sy)
        {
            matrix.Scale(sx, sy, System.Drawing.Drawing2D.MatrixOrder.Append);
            return true;
        }

        public virtual bool PostRotate(float degrees)
        {
            matrix.Rotate(degrees, System.Drawing.Drawing2D.MatrixOrder.Append);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            matrix.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed partial class Rect : Java.Lang.Object
    {
        internal readonly int left, top, right, bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public partial class Typeface : Java.Lang.Object
    {
        internal readonly System.Drawing.FontStyle style;

        Typeface(System.Drawing.FontStyle style)
        {
            this.style = style;
        }

        public static Typeface DefaultFromStyle(TypefaceStyle style)
        {
            return new Typeface(style == TypefaceStyle.Bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
        }
    }

    /// <summary>How to draw: colour, style, text size and face (the device's sans-serif font).</summary>
    public partial class Paint : Java.Lang.Object
    {
        System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;

        public Paint()
        {
            TextSize = 12;
            Color = Color.Black;
            TextAlign = Align.Left;
            SetStyle(Style.Fill);
        }

        public Paint(PaintFlags flags) : this()
        {
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
        }

        public Color Color { get; set; }

        public virtual float TextSize { get; set; }

        public virtual Align TextAlign { get; set; }

        public virtual float StrokeWidth { get; set; }

        public virtual bool AntiAlias { get; set; }

        internal Style style;

        public virtual void SetStyle(Style style)
        {
            this.style = style;
        }

        public virtual Typeface SetTypeface(Typeface typeface)
        {
            fontStyle = typeface.style;
            return typeface;
        }

        internal System.Drawing.Font Font()
        {
            return new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, TextSize, fontStyle, System.Drawing.GraphicsUnit.Pixel);
        }

        /// <summary>Distance above the baseline (negative).</summary>
        public virtual float Ascent()
        {
            var family = System.Drawing.FontFamily.GenericSansSerif;
            return -TextSize * family.GetCellAscent(fontStyle) / family.GetEmHeight(fontStyle);
        }

        public virtual float Descent()
        {
            var family = System.Drawing.FontFamily.GenericSansSerif;
            return TextSize * family.GetCellDescent(fontStyle) / family.GetEmHeight(fontStyle);
        }

        public virtual float MeasureText(string text)
        {
            if (text.Length == 0)
                return 0;
            // GenericTypographic leaves out trailing spaces, so "ab " measures as "ab" here, while
            // Android's measureText counts the advance of those spaces.
            using (var b = new System.Drawing.Bitmap(1, 1))
            using (var g = System.Drawing.Graphics.FromImage(b))
            using (var font = Font())
                return g.MeasureString(text, font, System.Drawing.PointF.Empty, System.Drawing.StringFormat.GenericTypographic).Width;
        }

        public sealed partial class Align : Java.Lang.Object
        {
            Align()
            {
            }

            public static Align Left { get; } = new Align();
        }

        public sealed partial class Style : Java.Lang.Object
        {
            Style()
            {
            }

            public static Style Fill { get; } = new Style();
        }
    }

    /// <summary>Draws on a mutable bitmap.</summary>
    public partial class Canvas : Java.Lang.Object
    {
        readonly Bitmap bitmap;

        public Canvas(Bitmap bitmap)
        {
            if (!bitmap.mutable)
                throw new Java.Lang.IllegalStateException("Immutable bitmap passed to Canvas constructor");
            this.bitmap = bitmap;
        }

        public virtual void DrawRect(Rect r, Paint paint)
        {
            using (var g = System.Drawing.Graphics.FromImage(bitmap.Image))
            using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(paint.Color.ToArgb())))
                g.FillRectangle(brush, r.left, r.top, r.right - r.left, r.bottom - r.top);
        }

        /// <summary>y is the baseline of the text.</summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var g = System.Drawing.Graphics.FromImage(bitmap.Image))
            using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(paint.Color.ToArgb())))
            using (var font = paint.Font())
            {
                g.TextRenderingHint = paint.AntiAlias ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                g.DrawString(text, font, brush, x, y + paint.Ascent(), System.Drawing.StringFormat.GenericTypographic);
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource (or a plain colour).</summary>
    public partial class Drawable : Java.Lang.Object
    {
        internal Drawable(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
