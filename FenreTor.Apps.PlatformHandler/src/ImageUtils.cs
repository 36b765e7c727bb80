/*
 * Android image helpers that decode files or byte arrays into bitmaps, shrink them with
 * power-of-two subsampling plus matrix scaling, apply EXIF rotation, and write the results as JPEG
 * or PNG to files, streams or byte arrays. The file-to-file paths run GetBitmapRotation (through
 * GetExifOrientation), then GetDownScaledBitmapFromImageFile, then CompressBitmapToJpegFile, and
 * finally copy or rewrite the EXIF date on the new file. Bitmaps hold native memory, so most
 * transforming methods recycle the bitmap they replaced and hand the new one to the caller.
 * Failures are mostly caught, logged through Logger and reported as null, false or a default
 * value. A cache sized by bitmap memory sits alongside.
 */
using Android.Content;
using Android.Graphics;
using CytaRix.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using static Android.Graphics.Bitmap;

using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using static Android.OS.Build;

namespace FenreTor.Apps.PlatformHandler
{
    public class ImageUtils
    {        
        /// <summary>
        /// Callers can only assign it. It must be set before any call that can fail, since every
        /// catch block in the class logs through it, and a null logger would throw from inside the
        /// catch.
        /// </summary>
        public ILogger Logger { private get; set; }

        /// <summary>
        /// Decodes, scales and rotates the file through GetDownScaledBitmapFromImageFile, then
        /// JPEG-encodes it in memory; returns null when decoding fails or encoding throws.
        /// </summary>
        public byte[] DownScaleImageFileToJpegByteArray(string strFilepath, int iMaxDestinationSize, bool bExactSize, int iJpegCompression)
        {
            Bitmap bitmap = GetDownScaledBitmapFromImageFile(strFilepath, iMaxDestinationSize, bExactSize); 

            if (bitmap == null)
                return null;

            return CompressBitmapToJpegByteArray(bitmap, iJpegCompression);
        }
        /// <summary>
        /// Produces a downscaled, upright JPEG copy of a source image and carries only the EXIF
        /// date/time across; the orientation tag isn't copied because
        /// GetDownScaledBitmapFromImageFile has already rotated the pixels. Returns false on any
        /// failure, including an unreadable source or an unwritable destination, both of which are
        /// caught and logged here.
        /// </summary>
        public bool DownScaleImageFileToNewJpegFile(string strFilepathSource, string strFilepathDestination, int iMaxDestinationSize, bool bExactSize, int iJpegCompression)
        {
            try
            {
                Bitmap bitmap = GetDownScaledBitmapFromImageFile(strFilepathSource, iMaxDestinationSize, bExactSize); 

                if (bitmap != null)
                {
                    // Read before compressing; a null result means the source has no such tag and
                    // nothing is written back below.
                    var exif = new ExifInterface(strFilepathSource);
                    string strDateTime = exif.GetAttribute(ExifInterface.TagDateTime);

                    if (CompressBitmapToJpegFile(bitmap, strFilepathDestination, iJpegCompression))
                    {
                        if (strDateTime != null)
                        {
                            // Reopens the freshly written JPEG, which Bitmap.Compress produced
                            // without EXIF data, and rewrites it in place through SaveAttributes.
                            var outputExif = new ExifInterface(strFilepathDestination);
                            outputExif.SetAttribute(ExifInterface.TagDateTime, strDateTime);
                            outputExif.SaveAttributes();
                        }

                        // The bitmap is owned here once GetDownScaledBitmapFromImageFile returns
                        // it, so both branches recycle it.
                        bitmap.Recycle();
                        return true;
                    }
                    else
                        bitmap.Recycle();
                }
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to downscale image to Jpeg file.", eException);
            }

            return false;
        }

        /// <summary>
        /// Scales and optionally rotates a caller-supplied bitmap through GetDownScaledBitmap and
        /// writes it as JPEG. GetDownScaledBitmap may recycle the input, so the caller should treat
        /// bitmap as consumed.
        /// </summary>
        public bool DownScaleBitmapToJpegFile(Bitmap bitmap, string strFilepathDestination, int iMaxDestinationSize, bool bExactSize, int iJpegCompression, int rotation = 0)
        {
            try
            {
                Bitmap scaledBitmap = GetDownScaledBitmap(bitmap, iMaxDestinationSize, bExactSize, rotation);

                if (scaledBitmap != null)
                    if (CompressBitmapToJpegFile(scaledBitmap, strFilepathDestination, iJpegCompression))
                        return true;
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to downscale bitmap to Jpeg file.", eException);
            }

            return false;
        }

        /// <summary>
        /// Re-encodes image bytes in any format BitmapFactory reads as JPEG, quality 95 by default.
        /// abyData must not be null, since its Length is read directly. If the bytes don't decode,
        /// the null bitmap makes the compress step throw, which is logged and returns false after
        /// the destination file has already been created empty.
        /// </summary>
        public bool SaveByteArrayAsJpegFile(byte[] abyData, string strFilePath, int iJpegCompression = 95)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(abyData, 0, abyData.Length);
             
            return CompressBitmapToJpegFile(bitmap, strFilePath, iJpegCompression);
        }

        public bool CompressBitmapToJpegFile(Bitmap bitmap, string strFilepath, int iJpegCompression)
        {
            // FileMode.Create truncates an existing file. The stream is opened outside
            // CompressBitmapToJpegStream's try, so a bad path or missing permission throws to the
            // caller instead of returning false.
            using (FileStream stream = new FileStream(strFilepath, FileMode.Create))
            { 
                return CompressBitmapToJpegStream(bitmap, stream, iJpegCompression);
            } 
        }
        /// <summary>
        /// Encodes into a growable MemoryStream and returns a copy of its contents, or null when
        /// encoding threw.
        /// </summary>
        public byte[] CompressBitmapToJpegByteArray(Bitmap bitmap, int iJpegCompression)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                if (CompressBitmapToJpegStream(bitmap, stream, iJpegCompression))
                    return stream.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Returns true whenever Compress doesn't throw; the bool that Compress itself returns
        /// isn't examined. The stream is left open, positioned after the written data, for the
        /// caller to manage.
        /// </summary>
        public bool CompressBitmapToJpegStream(Bitmap bitmap, System.IO.Stream stream, int iJpegCompression)
        {
            try
            { 
                // Quality is clamped into 1..95: for example 100 becomes 95, and 0 or -5 becomes
                // 1, so callers can pass any int.
                if (iJpegCompression > 95)
                    iJpegCompression = 95;

                if (iJpegCompression < 1)
                    iJpegCompression = 1;

                bitmap.Compress(Bitmap.CompressFormat.Jpeg, iJpegCompression, stream);
                return true;
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to compress bitmap to Jpeg.", eException);
            }

            return false;
        }

        /// <summary>
        /// PNG counterpart of CompressBitmapToJpegFile, with the same overwrite behavior and the
        /// same exception path when opening the stream.
        /// </summary>
        public bool CompressBitmapToPngFile(Bitmap bitmap, string strFilepath)
        {
            using (FileStream stream = new FileStream(strFilepath, FileMode.Create))
            {
                return CompressBitmapToPngStream(bitmap, stream); 
            } 
        }
        public byte[] CompressBitmapToPngByteArray(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                if (CompressBitmapToPngStream(bitmap, stream))
                    return stream.ToArray();
            }

            return null;
        }

        public bool CompressBitmapToPngStream(Bitmap bitmap, System.IO.Stream stream)
        {
            try
            {
                // PNG is lossless, so Android ignores the quality argument and the 100 has no
                // effect on the output.
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return true;
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to compress bitmap to PNG.", eException);
            }

            return false;
        }

        /// <summary>
        /// Decodes an image file at reduced resolution, applies its EXIF rotation, and returns a
        /// new bitmap owned by the caller, or null on failure. The file is decoded twice: a
        /// bounds-only pass reads the dimensions, then a real pass uses a power-of-two InSampleSize
        /// so the full-size image is never held in memory. With bExactSize, halving stops once the
        /// longer side is below twice the target and a matrix scale finishes the job. Without it,
        /// halving continues until the side fits, so the result lands between half the target and
        /// the target. bSquare center-crops to the shorter side.
        /// </summary>
        public Bitmap GetDownScaledBitmapFromImageFile(string strFilepath, int iMaxDestinationSize, bool bExactSize, bool bSquare = false)
        {
            Bitmap bitmap = null;

            try
            {
                int rotation = GetBitmapRotation(strFilepath);
                
                BitmapFactory.Options options = new BitmapFactory.Options();
                // Only OutWidth and OutHeight are filled in; no pixel memory is allocated on this
                // pass.
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeFile(strFilepath, options);
                int srcWidth = options.OutWidth;
                int srcHeight = options.OutHeight;
                int inSampleSize = 1;
                // && binds tighter than ||, so exactly one half of the condition applies, chosen
                // by bExactSize. With 4000x3000 and a target of 1000, the exact mode halves to
                // 2000 (sample 2), then to 1000 (sample 4), and stops since 1000 < 2000; the
                // non-exact mode also stops at 1000 with sample 4. With 3000x2000, the exact mode
                // stops at 1500 (sample 2), while the non-exact mode goes on to 750 (sample 4).
                while (bExactSize && Java.Lang.Math.Max(srcWidth, srcHeight) >= iMaxDestinationSize * 2 || !bExactSize && Java.Lang.Math.Max(srcWidth, srcHeight) > iMaxDestinationSize)
                {
                    srcWidth /= 2;
                    srcHeight /= 2;
                    inSampleSize *= 2;
                }

                options.InJustDecodeBounds = false;
                options.InDither = false;
                options.InSampleSize = inSampleSize;
                // InScaled false stops density-based rescaling, and Argb8888 keeps full color with
                // alpha, so the decoded size depends only on InSampleSize.
                options.InScaled = false;
                options.InPreferredConfig = Bitmap.Config.Argb8888;
                bitmap = BitmapFactory.DecodeFile(strFilepath, options);

                using (Matrix m = new Matrix())
                {
                    // The scale is computed from the halved bounds values, not from the decoded
                    // bitmap's own size. Continuing the 3000x2000 exact case, 1000 / 1500 gives
                    // 0.667, yielding roughly 1000x667. In non-exact mode the longer side already
                    // fits, so no scale is added.
                    if (Java.Lang.Math.Max(bitmap.Width, bitmap.Height) > iMaxDestinationSize)
                    {
                        float scaleFactor = (float)iMaxDestinationSize / Java.Lang.Math.Max(srcWidth, srcHeight);
                        m.PostScale(scaleFactor, scaleFactor);
                    }

                    // Rotation is appended after scaling. CreateBitmap sizes its output to the
                    // transformed bounds, so a 90 or 270 degree turn swaps width and height.
                    m.PostRotate(rotation);

                    if (bSquare)
                    {
                        // Crop offsets are in decoded-bitmap pixels, before the matrix applies.
                        // For 1200x800 the window starts at x = 600 - 400 = 200 and is 800x800;
                        // for a portrait 800x1200 it starts at y = 200 instead.
                        if (bitmap.Width > bitmap.Height)
                        {
                            var bitmapNew = Bitmap.CreateBitmap(bitmap, bitmap.Width / 2 - bitmap.Height / 2, 0, bitmap.Height, bitmap.Height, m, true);
                            // CreateBitmap can return the source itself when the matrix is
                            // identity and the whole bitmap is used; clearing the local keeps
                            // finally from recycling the bitmap being returned.
                            if (bitmapNew == bitmap)
                                bitmap = null;

                            return bitmapNew;
                        }
                        else
                        {
                            var bitmapNew = Bitmap.CreateBitmap(bitmap, 0, bitmap.Height / 2 - bitmap.Width / 2, bitmap.Width, bitmap.Width, m, true);

                            if (bitmapNew == bitmap)
                                bitmap = null;

                            return bitmapNew;
                        }
                    }
                    else
                    {
                        var bitmapNew = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, m, true);

                        if (bitmapNew == bitmap)
                            bitmap = null;

                        return bitmapNew;
                    }
                }
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to downscale image from file.", eException);
            }
            finally
            {
                // Frees the full decoded bitmap after a new one has been made, and also on
                // failure, so it lives no longer than this call.
                if (bitmap != null)
                {
                    bitmap.Recycle();
                    bitmap.Dispose();
                    bitmap = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a mutable ARGB_8888 copy in which every pixel whose RGB equals fromColor's takes
        /// toColor's RGB while keeping its own alpha. The alpha values passed in on both colors are
        /// ignored, and fully transparent pixels (alpha 0) are left alone. The original bitmap is
        /// neither changed nor recycled; on failure the copy is dropped and null is returned.
        /// </summary>
        public Bitmap ReplaceColorInBitmap(Bitmap bitmapOriginal, Color fromColor, Color toColor)
        {
            Bitmap bitmapTarget = bitmapOriginal.Copy(Config.Argb8888, true);

            try
            { 
                int[] pixels = new int[bitmapTarget.Height * bitmapTarget.Width];
                bitmapOriginal.GetPixels(pixels, 0, bitmapTarget.Width, 0, 0, bitmapTarget.Width, bitmapTarget.Height);

                for (int i = 0; i < pixels.Length; i++)
                { 
                    // Trying each alpha from 1 to 255 matches the pixel whatever its alpha. Only
                    // one alpha can match, so each pixel is replaced at most once. This costs 255
                    // comparisons per pixel, about 255 million for a 1000x1000 image.
                    for (int alpha = 1; alpha < 256; alpha++)
                    {
                        fromColor.A = (byte)alpha;
                        if (pixels[i] == fromColor.ToArgb())
                        {
                            toColor.A = (byte)alpha;
                            pixels[i] = toColor.ToArgb();
                        }
                    } 
                    
                }
                
                bitmapTarget.SetPixels(pixels, 0, bitmapTarget.Width, 0, 0, bitmapTarget.Width, bitmapTarget.Height);

                return bitmapTarget;
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to change colors in bitmap from file.", eException);
            }

            return null;
        }

        /// <summary>
        /// Encodes as PNG into memory and returns Base64; Base64Flags.Default inserts line breaks
        /// every 76 characters. If encoding throws, the failure is logged and whatever bytes were
        /// written so far, possibly none, are encoded.
        /// </summary>
        public string ConvertBitmapToBase64(Bitmap bmp)
        {
            MemoryStream ms = new MemoryStream();
            CompressBitmapToPngStream(bmp, ms);
            return Base64.EncodeToString(ms.ToArray(), Base64Flags.Default);
        }

        /// <summary>
        /// Scales a bitmap so its longer side is at most iMaxDestinationSize, keeping the aspect
        /// ratio; bitmaps already within the limit keep their size. Only positive rotations are
        /// applied, before scaling. Without rotation, the caller's bitmap is recycled in finally
        /// unless it is itself returned, so it must not be used afterwards; with rotation, only the
        /// rotated intermediate is recycled.
        /// </summary>
        public Bitmap GetDownScaledBitmap(Bitmap bitmap, int iMaxDestinationSize, bool bExactSize, int rotation = 0)
        {
            try
            {
                using (Matrix m = new Matrix())
                {
                    if (rotation > 0)
                    {
                        m.PostRotate(rotation);
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, m, true);
                    }
                    
                    var newWidth = bitmap.Width;
                    var newHeight = bitmap.Height;

                    // With a target of 1000, 4000x3000 takes the width branch with ratio 0.25 and
                    // becomes 1000x750. Portrait and square images take the height branch, so
                    // 3000x3000 becomes 1000x1000. The cast truncates, so 1001x333 becomes
                    // 1000x332.
                    if (newWidth > newHeight)
                    {
                        if (newWidth > iMaxDestinationSize)
                        {
                            float ratio = ((float)iMaxDestinationSize / newWidth);
                            newWidth = iMaxDestinationSize;
                            newHeight = (int)(newHeight * ratio);
                        }
                    }
                    else
                    {
                        if (newHeight > iMaxDestinationSize)
                        {
                            float ratio = ((float)iMaxDestinationSize / newHeight);
                            newHeight = iMaxDestinationSize;
                            newWidth = (int)(newWidth * ratio);
                        }
                    }

                    // CreateScaledBitmap may return the same instance when the size is unchanged;
                    // the check below catches that case so the result isn't recycled.
                    Bitmap bitmapNew = Bitmap.CreateScaledBitmap(bitmap, newWidth, newHeight, true);

                    if (bitmapNew == bitmap)
                        bitmap = null;

                    return bitmapNew;
                }
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to downscale image from file.", eException);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Recycle();
                    bitmap.Dispose();
                    bitmap = null;
                }
            }

            return null;
        } 

        /// <summary>
        /// Byte-array variant of GetDownScaledBitmapFromImageFile, with the same two-pass decode
        /// and halving loop but no EXIF rotation or square cropping; bExactSize defaults to true.
        /// </summary>
        public Bitmap GetDownScaledBitmapFromByteArray(byte[] abySource, int iMaxDestinationSize, bool bExactSize = true)
        {
            Bitmap bitmap = null;

            try
            {
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeByteArray(abySource, 0, abySource.Length, options);
                int srcWidth = options.OutWidth;
                int srcHeight = options.OutHeight;
                int inSampleSize = 1;
                while (bExactSize && Java.Lang.Math.Max(srcWidth, srcHeight) >= iMaxDestinationSize * 2 || !bExactSize && Java.Lang.Math.Max(srcWidth, srcHeight) > iMaxDestinationSize)
                {
                    srcWidth /= 2;
                    srcHeight /= 2;
                    inSampleSize *= 2;
                }

                options.InJustDecodeBounds = false;
                options.InDither = false;
                options.InSampleSize = inSampleSize;
                options.InScaled = false;
                options.InPreferredConfig = Bitmap.Config.Argb8888;
                bitmap = BitmapFactory.DecodeByteArray(abySource, 0, abySource.Length, options);
                
                using (Matrix m = new Matrix())
                {
                    // Unlike the file variant, the scale factor here comes from the decoded
                    // bitmap's actual dimensions.
                    if (Java.Lang.Math.Max(bitmap.Width, bitmap.Height) > iMaxDestinationSize)
                    {
                        float scaleFactor = (float)iMaxDestinationSize / Java.Lang.Math.Max(bitmap.Width, bitmap.Height);
                        m.PostScale(scaleFactor, scaleFactor);
                    }

                    Bitmap bitmapNew = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, m, true);

                    if (bitmapNew == bitmap)
                        bitmap = null;

                    return bitmapNew;
                }
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to downscale image from byte array.", eException);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Recycle();
                    bitmap.Dispose();
                    bitmap = null;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns a rotated copy and recycles the input unless CreateBitmap handed back the same
        /// instance, for example with a rotation of 0, so the caller must use only the returned
        /// bitmap. If rotating throws, the input is still recycled and null is returned.
        /// </summary>
        public Bitmap RotateBitmap(Bitmap bitmap, int rotation)
        { 
            try
            {
                using (Matrix m = new Matrix())
                {
                    m.PostRotate(rotation);

                    Bitmap bitmapNew = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, m, true);

                    if (bitmapNew == bitmap)
                        bitmap = null;

                    return bitmapNew;
                }
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to rotate bitmap.", eException);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Recycle();
                    bitmap.Dispose();
                    bitmap = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Renders single-line text into a bitmap just large enough to hold it. Glyphs are drawn on
        /// the baseline at y = -ascent, so the tallest ones touch the top. Height is the ascent
        /// plus the descent: an ascent of -28 and a descent of 7 give baseline 28 and height 35.
        /// Width is the measured advance, truncated to int.
        /// </summary>
        public Bitmap TextAsBitmap(string text, float textSize, Color textColor)
        {
            Paint paint = new Paint(PaintFlags.AntiAlias);
            paint.TextSize = textSize;
            paint.Color = textColor;
            paint.TextAlign = Paint.Align.Left;
            float baseline = -paint.Ascent(); // ascent() is negative
            int width = (int)(paint.MeasureText(text) + 0.0f);
            int height = (int)(baseline + paint.Descent() + 0.0f);
            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            canvas.DrawText(text, 0, baseline, paint);
            return bitmap;
        }

        /// <summary>
        /// Same as DownScaleImageFileToNewJpegFileAddTextAndDate with an empty label, so only the
        /// date line is drawn.
        /// </summary>
        public bool DownScaleImageFileToNewJpegFileAddDate(string filepathSource, string filepathDestination, int maxDestinationSize, bool exactSize, int jpegCompression)
        {
            return DownScaleImageFileToNewJpegFileAddTextAndDate(filepathSource, filepathDestination, maxDestinationSize, exactSize, jpegCompression, "");
        }

        /// <summary>
        /// Creates a downscaled, upright JPEG with an optional text label and a date/time stamp
        /// burned into the top-left corner, and records that date in the destination's EXIF. The
        /// stamp uses the source's EXIF date when it parses, otherwise the current time. Returns
        /// false if anything before the EXIF write-back throws; a failure of SaveAttributes alone
        /// is logged but still returns true.
        /// </summary>
        public bool DownScaleImageFileToNewJpegFileAddTextAndDate(string filepathSource, string filepathDestination, int maxDestinationSize, bool exactSize, int jpegCompression, string text)
        {
            try
            {
                var exif = new ExifInterface(filepathSource);
                string strDateTime = exif.GetAttribute(ExifInterface.TagDateTime);
                // EXIF stores date/time as yyyy:MM:dd HH:mm:ss. A missing tag, or one that doesn't
                // match that layout exactly, falls through to DateTime.Now. Assigning dt in the
                // else branch keeps it defined for the EXIF write-back below.
                if (strDateTime != null && DateTime.TryParseExact(strDateTime, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                    strDateTime = dt.ToString("G"); //use local system date, time format
                else
                    strDateTime = (dt = DateTime.Now).ToString("G"); //use local system date, time format
                

                // Uses the non-square path, so the EXIF rotation is already in the pixels before
                // any text is drawn.
                var bitmap = GetDownScaledBitmapFromImageFile(filepathSource, maxDestinationSize, exactSize);
                // Canvas needs a mutable bitmap; the decoded one is copied into a mutable
                // ARGB_8888 copy before drawing, and the decoded one is freed.
                var decodedBitmap = bitmap;
                bitmap = bitmap.Copy(Config.Argb8888, true);
                decodedBitmap.Recycle();

                // The text is bold white at a fixed 30 px whatever the image size, and each line
                // sits on a black box.
                Paint paint = new Paint();
                paint.Color = Color.White;
                paint.SetStyle(Paint.Style.Fill);
                paint.StrokeWidth = 1;
                paint.TextSize = 30;

                Typeface typeface = Typeface.DefaultFromStyle(TypefaceStyle.Bold);
                paint.SetTypeface(typeface);
                paint.AntiAlias = true;

                Paint backgroundPaint = new Paint();
                backgroundPaint.Color = Color.Black;
                backgroundPaint.SetStyle(Paint.Style.Fill);

                var canvas = new Canvas(bitmap);
                // Each line gets a 30 px high box starting at x = 20, with its text baseline 25 px
                // below the box top and the box as wide as the measured text. With a label, the
                // label box spans y 20..50 and the date box 50..80; without one, the date box
                // spans 20..50.
                var y = 20;
                float lenght = 0;
                if (!string.IsNullOrEmpty(text))
                {
                    lenght = paint.MeasureText(text);
                    canvas.DrawRect(new Rect(20, y, (int)(20 + lenght), y + 30), backgroundPaint);
                    canvas.DrawText(text, 20, y + 25, paint);
                    y = y + 30;
                }

                lenght = paint.MeasureText(strDateTime);
                canvas.DrawRect(new Rect(20, y, (int)(20 + lenght), y + 30), backgroundPaint);
                canvas.DrawText(strDateTime, 20, y + 25, paint);
                    

                // After a successful write the bitmap is recycled and the method's ownership of it
                // ends.
                if (bitmap != null && CompressBitmapToJpegFile(bitmap, filepathDestination, jpegCompression))
                {
                    if (strDateTime != null)
                    {
                        // The displayed date is written back in the EXIF layout that GetImageDate reads.
                        var outputExif = new ExifInterface(filepathDestination);
                        outputExif.SetAttribute(ExifInterface.TagDateTime, dt.ToString("yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture));
                        // Caught on its own so that a failed EXIF write doesn't turn an image that
                        // was written into a false result.
                        try
                        {
                            outputExif.SaveAttributes();
                        }
                        catch (Exception eException)
                        {
                            Logger.LogException(LogSeverity.Error, "Failed to save exif information.", eException);
                        }
                    }

                    bitmap.Recycle();
                    return true;
                }
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to downscale image to Jpeg file and add text and date.", eException);
            }

            return false;
        }

        /// <summary>
        /// Returns the raw EXIF orientation value: ExifInterface.OrientationNormal when the tag is
        /// absent, and 0 when the file can't be read as EXIF, after logging.
        /// </summary>
        public int GetExifOrientation(string filepath)
        {
            int orientation = 0;
            try
            {
                var exif = new ExifInterface(filepath);
                orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, ExifInterface.OrientationNormal);
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to get image orientation", eException);
            }

            return orientation;
        }
        /// <summary>
        /// Stream variant of the path overload; the stream is read by ExifInterface and left open
        /// for the caller.
        /// </summary>
        public int GetExifOrientation(System.IO.Stream stream)
        {
            int orientation = 0;
            try
            {
                var exif = new ExifInterface(stream);
                orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, ExifInterface.OrientationNormal);
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to get image orientation", eException);
            }

            return orientation;
        }

        /// <summary>
        /// Returns null, after logging, when ExifInterface can't open the file.
        /// </summary>
        public ExifInterface GetExifInterface(string filepath)
        {
            try
            {
                return new ExifInterface(filepath);
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to get image Exif", eException);
            }

            return null;
        }

        public ExifInterface GetExifInterface(System.IO.Stream stream)
        {
            try
            {
                return new ExifInterface(stream);
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to get image Exif", eException);
            }

            return null;
        }

        /// <summary>
        /// Maps an EXIF orientation to the degrees that Matrix.PostRotate takes. Only the three
        /// pure rotations map; normal, 0, and the mirrored or transposed orientations all give 0.
        /// </summary>
        public int GetBitmapRotation(string filepath)
        {
            int rotation = 0; //normal

            switch (GetExifOrientation(filepath))
            {
                case ((int)Android.Media.Orientation.Rotate180):
                    rotation = 180;
                    break;
                case ((int)Android.Media.Orientation.Rotate90):
                    rotation = 90;
                    break;
                case ((int)Android.Media.Orientation.Rotate270):
                    rotation = 270;
                    break;
            }

            return rotation;
        }

        /// <summary>
        /// Stream counterpart of the path overload, with the same mapping.
        /// </summary>
        public int GetBitmapRotation(System.IO.Stream stream)
        {
            int rotation = 0; //normal

            switch (GetExifOrientation(stream))
            {
                case ((int)Android.Media.Orientation.Rotate180):
                    rotation = 180;
                    break;
                case ((int)Android.Media.Orientation.Rotate90):
                    rotation = 90;
                    break;
                case ((int)Android.Media.Orientation.Rotate270):
                    rotation = 270;
                    break;
            }

            return rotation;
        }

        /// <summary>
        /// Copies date/time, orientation, GPS latitude and GPS longitude from source to target,
        /// each only when the source has it, and keeps the target's other tags. SaveAttributes
        /// rewrites the target file in place, so the target must be a format ExifInterface can
        /// save, such as JPEG. Returns false after logging on any exception.
        /// </summary>
        public bool CopyExifInformation(string strSourceFilepath, string strTargetFilepath)
        {
            try
            {
                var source = new ExifInterface(strSourceFilepath);
                var output = new ExifInterface(strTargetFilepath);

                string strAttribute = source.GetAttribute(ExifInterface.TagDateTime);
                if (strAttribute != null)
                    output.SetAttribute(ExifInterface.TagDateTime, strAttribute);

                strAttribute = source.GetAttribute(ExifInterface.TagOrientation);
                if (strAttribute != null)
                    output.SetAttribute(ExifInterface.TagOrientation, strAttribute);

                strAttribute = source.GetAttribute(ExifInterface.TagGpsLatitude);
                if (strAttribute != null)
                    output.SetAttribute(ExifInterface.TagGpsLatitude, strAttribute);

                strAttribute = source.GetAttribute(ExifInterface.TagGpsLongitude);
                if (strAttribute != null)
                    output.SetAttribute(ExifInterface.TagGpsLongitude, strAttribute);

                output.SaveAttributes();
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Error, "Failed to copy Exif infromation from " + strSourceFilepath + " to " + strTargetFilepath, eException);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the EXIF date/time as a DateTime of unspecified kind. A missing tag hands null to
        /// ParseExact, which throws, so both that case and a malformed value fall back to
        /// DateTime.Now, logged at Debug severity. The time in the log message and the returned
        /// time come from separate reads of the clock.
        /// </summary>
        public DateTime GetImageDate(string strFilepath)
        {
            try
            {
                return DateTime.ParseExact(new ExifInterface(strFilepath).GetAttribute(ExifInterface.TagDateTime), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception eException)
            {
                Logger.LogException(LogSeverity.Debug, "Failed to get image date, using " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " instead.", eException);
            }

			return DateTime.Now;
        }
		
        public static double ConvertDMSToDegree(string stringDMS) 
        {
            string[] dmsParts = stringDMS.Split(',');
            string[] degreeParts = dmsParts[0].Split('/');
            double degreeNumerator = System.Convert.ToDouble(degreeParts[0]);
            double degreeDenominator = System.Convert.ToDouble(degreeParts[1]);
            double toDegrees = degreeNumerator / degreeDenominator;

            string[] minuteParts = dmsParts[1].Split('/');
            double minuteNumerator = System.Convert.ToDouble(minuteParts[0]);
            double minuteDenominator = System.Convert.ToDouble(minuteParts[1]);
            double toMinutes = minuteNumerator / minuteDenominator;

            string[] secondParts = dmsParts[2].Split('/');
            double secondNumerator = System.Convert.ToDouble(secondParts[0]);
            double secondDenominator = System.Convert.ToDouble(secondParts[1]);
            double toSeconds = secondNumerator / secondDenominator;

            return (toDegrees + (toMinutes / 60)) + ((toSeconds / 3600));
        }

        /// <summary>
        /// Builds an image-capture intent with no output target set. On Android N (API 24) and
        /// later it also carries the read-URI grant flag, which applies to any content URI the
        /// intent holds.
        /// </summary>
        public Intent GetStartCameraIntent()
        {
            Intent cameraIntent = new Intent(MediaStore.ActionImageCapture);
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                cameraIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            }

            return cameraIntent;
        }
    }
    /// <summary>
    /// LRU cache whose capacity and entry sizes are counted in kilobytes of bitmap memory, so size
    /// is the maximum total in KB. Values must be Android Bitmaps, because SizeOf calls
    /// Bitmap.getByteCount on every value through JNI.
    /// </summary>
    public class MemoryLimitedLruCache : AndroidX.Collection.LruCache
    {
        public MemoryLimitedLruCache(int size) : base(size)
        {
        }

        protected override int SizeOf(Java.Lang.Object key, Java.Lang.Object value)
        {
            // getByteCount is looked up by name and signature on each call. The integer division
            // rounds down: a 1000x750 ARGB_8888 bitmap holds 3,000,000 bytes and counts as 2929,
            // while a bitmap under 1024 bytes counts as 0.
            IntPtr mid = JNIEnv.GetMethodID(JNIEnv.FindClass("android/graphics/Bitmap"), "getByteCount", "()I");
            return JNIEnv.CallIntMethod(value.Handle, mid) / 1024;
        }
    }
}
