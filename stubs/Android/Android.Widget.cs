// Stand-in for Android.Widget (core widgets): TextView, EditText, Button, LinearLayout, FrameLayout,
// Toast (shown on the device's screen); and Android.Text's input types and text-changed event.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected TextView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                SelectionStart = SelectionEnd = 0;
                // Listeners get an argument with no text, start or counts, unlike Xamarin.Android,
                // whose TextChangedEventArgs carries Text, Start, BeforeCount and AfterCount.
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        public void SetText(int resid)
        {
            Text = Context.Resources.GetString(resid);
        }

        internal Color? textColor;

        public virtual void SetTextColor(Color color)
        {
            textColor = color;
        }

        internal int lines;

        public virtual void SetLines(int lines)
        {
            this.lines = lines;
        }

        internal bool singleLine;

        public virtual void SetSingleLine(bool singleLine)
        {
            this.singleLine = singleLine;
        }

        public virtual GravityFlags Gravity { get; set; }

        public virtual InputTypes InputType { get; set; }

        public virtual int SelectionStart { get; internal set; }

        public virtual int SelectionEnd { get; internal set; }

        internal override void ApplyAttributes(StandIn.LayoutAttributes a)
        {
            base.ApplyAttributes(a);
            string t = a.Get("text");
            if (t != null)
                text = StandIn.ResourceTable.Resolve(t);
        }

        internal override string DescribeState()
        {
            return "\"" + text + "\"";
        }
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual void SetSelection(int start, int stop)
        {
            // A start past stop throws here, while Android accepts a reversed selection; bounds
            // outside the text throw as they do in Android.
            if (start < 0 || stop > Text.Length || start > stop)
                throw new Java.Lang.IndexOutOfBoundsException("setSelection " + start + ", " + stop + " out of bounds for length " + Text.Length);
            SelectionStart = start;
            SelectionEnd = stop;
        }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected Button(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            // Always wraps content both ways, whatever the orientation, unlike Android, which
            // gives a vertical LinearLayout a match-parent width.
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public float Weight { get; set; }
        }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
    }

    public partial class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The context and duration are ignored, so every toast is shown alike, while Android
            // uses the duration for how long it stays.
            return new Toast(text);
        }

        /// <summary>Shows the text on the device's screen (Device.Toasts).</summary>
        public virtual void Show()
        {
            StandIn.Device.ShowToast(text);
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 8192,
        TextFlagMultiLine = 131072,
        TextFlagNoSuggestions = 524288,
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs()
        {
        }
    }
}
