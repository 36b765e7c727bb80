/*
 * Filters out rapid repeat taps on an Android button. Every constructor hooks the base click, and
 * a click within 200 ms of the last accepted one is dropped before the new Click event is raised.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace FenreTor.Apps.PlatformHandler
{
    public class BMButton : Button
    {
        private const int MinMillisecondsBetweenClicks = 200;

        private DateTime lastClickTime;
        /// <summary>
        /// Hides Button.Click with new, so only handlers added through a BMButton-typed reference
        /// get filtered clicks. A Button-typed reference still reaches the raw event.
        /// </summary>
        public new event EventHandler? Click;

        public BMButton(Context context)
            : base(context)
        {
            RegisterToBaseClick();
        }

        public BMButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            RegisterToBaseClick();
        }

        public BMButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            RegisterToBaseClick();
        }

        public BMButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            RegisterToBaseClick();
        }

        protected BMButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            RegisterToBaseClick();
        }

        private void RegisterToBaseClick()
        {
            base.Click += BMButton_Click;
        }

        private void BMButton_Click(object? sender, EventArgs e)
        {
            // lastClickTime starts at DateTime.MinValue, so the first click passes. Dropped clicks
            // do not move it; for example, taps at 0, 150 and 250 ms raise Click at 0 and 250.
            lock (this)
            {
                // doppelte Klicks kurz hintereinander simpel abblocken
                if (lastClickTime.AddMilliseconds(MinMillisecondsBetweenClicks) > DateTime.UtcNow)
                {
                    return;
                }
                else
                {
                    lastClickTime = DateTime.UtcNow;
                }
            }

            Click?.Invoke(this, e);
        }
    }
}
