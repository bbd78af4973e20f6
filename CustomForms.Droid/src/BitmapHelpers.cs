using System;
using System.IO;
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.Content;

namespace CustomForms.Droid
{
    /// <summary>
    /// Bitmap scaling, rotation and Base64 conversion shared by the photo control.
    /// </summary>
    public static class BitmapHelpers
    {
        private const int DefaultJpegCompressionQuality = 75;
        /// <summary>
        /// Loads the bitmap from the given path, scales it so that its shorter side
        /// matches the provided size, and then gets the correct orientation of the picture
        /// using Exif
        /// </summary>
        /// <returns>The and resize bitmap.</returns>
        /// <param name="fileName">File name.</param>
        /// <param name="resolution">The shorter side of the bitmap will have this size.</param>
        public static Bitmap LoadAndResizeBitmap(string fileName, int resolution)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // The EXIF rotation and the scale go into a single matrix, so CreateBitmap needs only
            // one pass.
            Matrix matrix = new Matrix();
            // Reads only the dimensions; no pixel memory is allocated for this call.
            BitmapFactory.DecodeFile(fileName, options);
            // We need to rotate the according to the EXIF value

            ExifInterface exif = new ExifInterface(fileName);
            var orientation = (Android.Media.Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Undefined);

            switch (orientation)
            {
                case Android.Media.Orientation.Rotate90:
                    matrix.PostRotate(90);
                    break;
                case Android.Media.Orientation.Rotate180:
                    matrix.PostRotate(180);
                    break;
                case Android.Media.Orientation.Rotate270:
                    // The other cases post-rotate; for a pure rotation the order does not matter
                    // because scaling is uniform.
                    matrix.PreRotate(270);
                    break;
                default: // Undefined and Normal
                    break;
            }

            options.InJustDecodeBounds = false;
            // Decodes at full size with no InSampleSize, so very large photos can raise
            // OutOfMemoryError, which PhotoButton catches.
            var bitmap = BitmapFactory.DecodeFile(fileName, options);
            if (bitmap == null)
            {
                throw new BitmapEmptyException("File does not exist or it could not decoded into a bitmap");
            }

            // Scale is taken from the shorter side. Example: 3000x4000 with resolution 480 gives
            // 0.16, so the result is 480x640.
            float scale = 0;
            // Maintain aspect ratio
            if (bitmap.Height > bitmap.Width)
            {
                scale = (float)resolution / bitmap.Width;
            }
            else
            {
                scale = (float)resolution / bitmap.Height;
            }
            // Scale
            matrix.PostScale(scale, scale);

            // Filter set to true smooths the image when it is scaled down.
            return Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
        }

        /// <summary>
        /// Generates a bitmap from the src, scaled to fit within a square of the bounding size
        /// </summary>
        /// <returns>The new bitmap.</returns>
        /// <param name="src">Source.</param>
        /// <param name="boundingSize">Bounding Size.</param>
        public static Bitmap Resize(Bitmap src, int boundingSize)
        {
            if (src == null)
            {
                throw new ArgumentNullException("src");
            }
            int height2 = src.Height;
            int width2 = src.Width;
            // Fits inside a square. Example: 480x640 in 500 gives min(1.04, 0.78) = 0.78, so the
            // result is 375x500; smaller images are scaled up.
            float s_x = (float)(boundingSize) / width2;
            float s_y = (float)boundingSize / height2;

            float scale = (s_x <= s_y ? s_x : s_y);
            // Get Matrix
            Matrix matrix = new Matrix();
            matrix.PostScale(scale, scale);

            return Bitmap.CreateBitmap(src, 0, 0, src.Width, src.Height, matrix, true);
        }

        public static int DpToPx(int dp)
        {
            float density = Application.Context.Resources.DisplayMetrics.Density;
            // Rounded, so 250dp at density 1.5 gives 375px.
            return (int)System.Math.Round((double)(dp * density));
        }

        /// <summary>
        /// Encode the specified Bitmap in Base64 with the default JPEG quality 
        /// </summary>
        /// <returns>The base64 encoded string.</returns>
        /// <param name="src">Source.</param>
        public static string ToBase64(this Bitmap src)
        {
            return BitmapHelpers.ToBase64(src, DefaultJpegCompressionQuality);
        }

        /// <summary>
        /// Encodes the specified bitmap in Base64 with a specifi JPEG quality
        /// </summary>
        /// <returns>The base64 encoded string.</returns>
        /// <param name="src">Source bitmap.</param>
        /// <param name="quality">Quality param passed to the android encoder</param>
        public static string ToBase64(Bitmap src, int quality)
        {
            // Clamped to the 0–100 range that Compress accepts, with 0 raised to 1.
            if (quality < 1)
            {
                quality = 1;
            }
            else if (quality > 100)
            {
                quality = 100;
            }

            using (var stream = new MemoryStream())
            {
                src.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Decodes a bitmap from its bas64 encoded representation.
        /// </summary>
        /// <returns>The decoded Bitmap.</returns>
        /// <param name="content">The base64 encoded string.</param>
        public static Bitmap FromBase64(string content)
        {
            var bytes = Convert.FromBase64String(content);
            // Returns null for bytes that do not decode; an invalid Base64 string throws
            // FormatException first.
            return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// Exception thrown whenever the bitmap being decoded doesn't exist
    /// or it could not be decoded
    /// </summary>
    class BitmapEmptyException : IOException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapEmptyException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public BitmapEmptyException(string message) : base(message)
        {
        }
    }
}
