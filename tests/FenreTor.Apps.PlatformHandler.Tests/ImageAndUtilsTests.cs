/*
 * Exercises PlatformHandler.ImageUtils on a JPEG written to the app's data folder with an EXIF
 * date and orientation. It also tests Utils' device-facing helpers and BMButton's tap throttle.
 * Device settings change what Utils sees (installer, storage volumes), so each assert comes after
 * the setting it depends on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Android.Graphics;
using Android.Media;
using StandIn;
using Xunit;

namespace FenreTor.Apps.PlatformHandler.Tests
{
    public class ImageAndUtilsTests : OnDevice
    {
        /// <summary>A 400x300 photo taken on 5 April 2023, stored turned (EXIF orientation 6).</summary>
        string Photo()
        {
            // The image is drawn with System.Drawing and its EXIF tags are set with ExifInterface,
            // so the date and the turn come only from those tags.
            string path = System.IO.Path.Combine(Handler.GetDataDirectory(), "photo.jpg");
            using (var image = new System.Drawing.Bitmap(400, 300))
                image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            var exif = new ExifInterface(path);
            exif.SetAttribute(ExifInterface.TagDateTime, "2023:04:05 06:07:08");
            exif.SetAttribute(ExifInterface.TagOrientation, "6");
            exif.SaveAttributes();
            return path;
        }

        [Fact]
        public void ImagesAreScaledTurnedAndStamped()
        {
            var images = Handler.ImageUtils;
            string photo = Photo();
            string small = photo + ".small.jpg";
            string stamped = photo + ".stamped.jpg";

            Assert.True(images.DownScaleImageFileToNewJpegFile(photo, small, 100, false, 80));
            Bitmap scaled = BitmapFactory.DecodeFile(small, new BitmapFactory.Options());
            // Orientation 6 turns the 400x300 image into 300x400. Scaling the longer side to 100
            // then gives 75x100.
            Assert.Equal(new[] { 75, 100 }, new[] { scaled.Width, scaled.Height });
            // The scaled copy keeps the EXIF date.
            Assert.Equal(new DateTime(2023, 4, 5, 6, 7, 8), images.GetImageDate(small));

            // The stamped copy keeps the date readable as EXIF, also on a Thai (Buddhist calendar) or Estonian phone.
            var before = CultureInfo.CurrentCulture;
            foreach (string culture in new[] { "th-TH", "et-EE" })
            {
                // Each culture is set in turn before stamping, so the date written and read back
                // must not follow that culture's calendar or digits.
                CultureInfo.CurrentCulture = new CultureInfo(culture);
                Assert.True(images.DownScaleImageFileToNewJpegFileAddTextAndDate(photo, stamped, 200, true, 80, "Vehicle 12"));
                Assert.Equal(new DateTime(2023, 4, 5, 6, 7, 8), images.GetImageDate(stamped));
            }
            CultureInfo.CurrentCulture = before;

            Bitmap red = images.TextAsBitmap("Hi", 20, Color.Red);
            Assert.True(red.Width > 0 && red.Height > 0);
            // "iVBOR" is how the PNG signature begins in Base64, so the bitmap is encoded as PNG.
            Assert.StartsWith("iVBOR", images.ConvertBitmapToBase64(red));
            // EXIF orientation 6 reads as a 90-degree rotation.
            Assert.Equal(90, images.GetBitmapRotation(photo));
        }

        [Fact]
        public void UtilsAnswerFromTheDevice()
        {
            string log = System.IO.Path.Combine(Handler.GetDataDirectory(), "app.log");
            File.WriteAllText(log, "line");
            var uri = Utils.UriFromFile(Activity, new Java.IO.File(log));
            // The URI is built from the provider authority (Package plus ".provider") and the
            // file's name under "files".
            Assert.Equal("content://" + Package + ".provider/files/app.log", uri.ToString());
            Assert.Equal("app.log", Utils.GetFileNameFromUri(Activity, uri));
            Assert.Equal("application/pdf", Utils.GetMimeType(".pdf"));
            Assert.False(Utils.InstalledFromGooglePlay(Activity));
            Device.SetSetting("installer", "com.android.vending");
            // Setting the installer to com.android.vending makes the app count as installed from
            // Google Play.
            Assert.True(Utils.InstalledFromGooglePlay(Activity));

            Device.SetSetting("storage.volumes", "7A2B-1C0D");
            // The volume's path is the device folder's storage folder plus the volume id.
            Assert.Equal(System.IO.Path.Combine(Folder, "storage", "7A2B-1C0D"), Utils.GetPathToNonPrimaryVolume(Activity, "7A2B-1C0D"));

            // When no view has that id, a new view serves as the snackbar's anchor.
            Utils.ShowSnackbar("Offline", "Retry", Activity.FindViewById(-1) ?? new Android.Views.View(Activity), Utils.SnackBarLength.Indefinite);
            Assert.Equal(new[] { "Offline" }, Device.Snackbars);
            Utils.CloseSnackbar();
            Assert.Empty(Device.Snackbars);
        }

        [Fact]
        public void ButtonLetsOneTapThroughPer200Milliseconds()
        {
            var button = new BMButton(Activity);
            int taps = 0;
            button.Click += (s, e) => taps++;
            button.PerformClick();
            button.PerformClick();
            Assert.Equal(1, taps);
            Thread.Sleep(250);
            // Two quick taps count once. After 250 ms, past the 200 ms window, the next tap
            // counts.
            button.PerformClick();
            Assert.Equal(2, taps);
        }
    }
}
