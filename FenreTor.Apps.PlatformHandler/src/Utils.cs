/*
 * Static helpers for an Android app: showing and closing one shared snackbar, reading a content
 * URI's display name, buffering a whole stream into a byte array, finding a storage path in the
 * external cache directories, building file URIs, checking the installer package, mapping
 * extensions to MIME types, and week arithmetic. ShowSnackbar stores its snackbar in a static
 * field that CloseSnackbar later dismisses, disposes and clears. The week helpers all build on
 * GetFirstDayOfFirstWeekOfYear, which puts week 1 on the Monday of the week holding the year's
 * first Thursday.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Icu.Util;
using Android.Provider;
using Android.Webkit;
using AndroidX.Core.Content;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.App;
using Google.Android.Material.Snackbar;
using Android.Views;
using System.Threading;

namespace FenreTor.Apps.PlatformHandler
{
    public static class Utils
    {
        public const char EOT = (char)0x03;
        public const char TabSeparator = (char)0x09;

        /// <summary>
        /// Holds the most recent snackbar from ShowSnackbar; showing another overwrites the
        /// reference without dismissing the earlier one, so only the latest can be closed here.
        /// </summary>
        static Snackbar snackbar = null;

        public enum SnackBarLength
        {
            Short, Long, Indefinite
        }

        public static void ShowSnackbar(string message, string buttonText, View parentView, SnackBarLength timeShown, Action<View> action = null)
        {
            // The length starts as Snackbar.LengthShort, so Short needs no case.
            int length = Snackbar.LengthShort;
            switch (timeShown)
            {
                case SnackBarLength.Long:
                    length = Snackbar.LengthLong;
                    break;

                case SnackBarLength.Indefinite:
                    length = Snackbar.LengthIndefinite;
                    break;
            }

            snackbar = Snackbar.Make(parentView, message, length);

            // A no-op handler is used when none is given, so SetAction always receives a delegate.
            if (action == null)
                action = (View v) => { };

            snackbar.SetAction(buttonText, action);
            snackbar.Show();
        }

        public static void CloseSnackbar()
        {
            snackbar?.Dismiss();
            snackbar?.Dispose();
            snackbar = null;
        }

        public static string GetFileNameFromUri(Context context, Android.Net.Uri uri)
        {
            string[] projection =
            {
                MediaStore.MediaColumns.DisplayName
            };
            var cr = context.ContentResolver;
            // Only the display-name column is requested; a null cursor or an empty result both
            // lead to a null return.
            var metaCursor = cr.Query(uri, projection, null, null, null);
            if (metaCursor != null)
            {
                try
                {
                    if (metaCursor.MoveToFirst())
                    {
                        var displayNameColumnIndex = metaCursor.GetColumnIndex(MediaStore.MediaColumns.DisplayName);
                        return metaCursor.GetString(displayNameColumnIndex);
                    }
                }
                finally
                {
                    // Runs on every path, including the early return of the name, so the cursor is
                    // always closed.
                    metaCursor.Close();
                }
            }
            return null;
        }

        public static byte[] ReadToEnd(Stream stream)
        {
            long originalPosition = 0;

            // Seekable streams are read from the start and restored afterwards; non-seekable
            // streams are read from their current position and left consumed.
            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is full, one extra byte is probed; only if it exists is the
                    // buffer doubled and that byte appended. Example: 5000 bytes fill 4096, the
                    // probe makes 4097 in an 8192 buffer, the next read adds 903, then a zero read
                    // ends the loop.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims the oversize buffer to the exact count (5000 in the example). A stream of
                // exactly 4096 bytes fails the probe, ends on a zero-length read and returns the
                // buffer uncopied.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        public static string GetPathToNonPrimaryVolume(Context context, string tag)
        {
            Java.IO.File[] externalCacheDirs = context.GetExternalCacheDirs();

            if (externalCacheDirs != null)
            {
                foreach (Java.IO.File file in externalCacheDirs)
                {
                    if (file != null)
                    {
                        string path = file.AbsolutePath;

                        if (path != null)
                        {
                            // Returns the prefix up to and including the first match of tag, e.g.
                            // "/a/X/b" with tag "X" gives "/a/X"; null if no directory contains
                            // it.
                            int index = path.IndexOf(tag);

                            if (index != -1)
                            {
                                return path.Substring(0, index) + tag;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static Android.Net.Uri UriFromFile(Context context, Java.IO.File file)
        {
            // From API 24 a content URI is built through FileProvider, whose authority is the
            // application's package name plus ".provider" and must match a provider declared in
            // the manifest; older versions get a plain file URI.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                return FileProvider.GetUriForFile(context, (Android.App.Application.Context.ApplicationInfo.PackageName + ".provider"), file);
            }
            else
            {
                return Android.Net.Uri.FromFile(file);
            }
        }

        // InstallerPackageName is a single-value string that tells you
        // which Android Market application has downloaded and
        // installed your application. It can be one of the following:
        // Application                              Value
        // Google Play mobile application           com.android.vending 
        // Google Play web application              com.google.android.feedback 
        // Amazon Appstore mobile application       com.amazon.venezia 
        // Amazon Appstore web application          com.android.vending 
        // Opera Mobile Store                       com.oupeng.store 
        // Opera Mini Mobile Store                  com.opera.mini.android 
        // Aptoide                                  cm.aptoide.pt 
        // SlideMe                                  com.slideme.sam.manager 
        // Yandex                                   ru.yandex.store 
        // Mobile Market                            com.smithmicro.mmpro 
        // SK Telecom T store                       com.skt.skaf.A000Z00040 
        // SnappzMarket                             com.snappzmarket 
        // Huawei App Gallery                       com.huawei.appmarket 
        // Mi.com Mobile App Store                  com.xiaomi.market 
        // 
        // and will be null if your application has been installed
        // through some other means, for example downloaded from
        // a website or or through "adb install ...".
        public static bool InstalledFromGooglePlay(Context context)
        {
            // Only these two installer names count; a null installer gives false.
            List<string> validInstallers = new List<string>();
            validInstallers.Add("com.android.vending");
            validInstallers.Add("com.google.android.feedback");

            var installer = context.PackageManager.GetInstallerPackageName(context.PackageName);

            return installer != null && validInstallers.Contains(installer);
        }

        public static string GetMimeType(string extension)
        {
            // The extension is expected with its leading dot, which is dropped, so ".pdf" is
            // looked up as "pdf"; an empty or null string throws.
            return MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.Substring(1));
        }
    }

    public static class DateTimeUtils
    {
        public static int GetWeekNumber(this DateTime date)
        {
            // Starts one year ahead because a late-December date can belong to week 1 of the next
            // year, then steps back (the postfix decrement passes the current year first) until
            // week 1 begins on or before the date.
            int year = date.Year + 1;
            DateTime firstDayOfFirstWeekOfYear;

            do
            {
                firstDayOfFirstWeekOfYear = GetFirstDayOfFirstWeekOfYear(year--);
            }
            while (firstDayOfFirstWeekOfYear > date);

            // Example: 31 Dec 2024 is a Tuesday; 2025's week 1 starts on Monday 30 Dec 2024, so
            // one whole day divided by 7 gives 0, plus 1, week 1.
            return (int)(date - firstDayOfFirstWeekOfYear).TotalDays / 7 + 1;
        }

        public static int GetNumberOfWeeksInYear(int year)
        {
            // The day before the next year's week 1 is the last day of this year's final week, so
            // its week number is the count of weeks.
            return GetWeekNumber(GetFirstDayOfFirstWeekOfYear(year + 1) - TimeSpan.FromDays(1));
        }

        public static DateTime GetFirstDayOfFirstWeekOfYear(int year)
        {
            DateTime firstDayOfFirstWeekOfYear = new DateTime(year, 1, 1, 0, 0, 0);

            // Shifts the numbering so Monday is 0 and Sunday, after the wrap below, is 6.
            int dayOfWeek = (int)firstDayOfFirstWeekOfYear.DayOfWeek - 1;

            if (dayOfWeek < 0)
                dayOfWeek += 7;

            // Friday to Sunday move forward to the next Monday, since that week's Thursday falls
            // in the previous year; Monday to Thursday move back to their own Monday.
            if (dayOfWeek > 3)
                firstDayOfFirstWeekOfYear += new TimeSpan((7 - dayOfWeek), 0, 0, 0);
            else
                firstDayOfFirstWeekOfYear -= new TimeSpan(dayOfWeek, 0, 0, 0); 

            return firstDayOfFirstWeekOfYear;
        }

        public static DateTime StartOfWeek(this DateTime date, DayOfWeek? startOfWeek)
        {
            if (startOfWeek == null)
            {
                CultureInfo ci = Thread.CurrentThread.CurrentCulture;

                startOfWeek = ci.DateTimeFormat.FirstDayOfWeek;
            }

            // Days back to the start day, wrapped to 0..6. Example: a Sunday (0) with a Monday
            // start (1) gives -1, then 6 days back; the time of day is dropped.
            var diff = (int)date.DayOfWeek - (int)startOfWeek;
            if (diff < 0)
                diff += 7;
            return date.AddDays(-1 * diff).Date;
        }
    }
}
