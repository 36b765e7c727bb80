// Stand-in for Android.Util: AndroidRuntimeException, IAttributeSet (the attributes of a layout
// element), Base64.
using System;

namespace Android.Util
{
    public partial class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }

    public partial interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0,
    }

    public partial class Base64 : Java.Lang.Object
    {
        /// <summary>Default: lines of 76 characters, each ended by a line feed, as android.util.Base64 does.</summary>
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            string s = Convert.ToBase64String(input);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i += 76)
                sb.Append(s, i, System.Math.Min(76, s.Length - i)).Append('\n');
            return sb.ToString();
        }
    }
}
