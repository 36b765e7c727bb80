// Stand-in for the framework's own constants the app names: android.Manifest.permission and
// android.R (ids, layouts, drawables of the platform).
namespace Android
{
    public sealed partial class Manifest : Java.Lang.Object
    {
        public sealed partial class Permission : Java.Lang.Object
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }

    public sealed partial class Resource : Java.Lang.Object
    {
        public sealed partial class Drawable : Java.Lang.Object
        {
            public const int IcMenuCloseClearCancel = 17301560;
            public const int IcMenuCompass = 17301570;
            public const int IcMenuPreferences = 17301577;
        }

        public sealed partial class Id : Java.Lang.Object
        {
            public const int Home = 16908332;
        }

        public sealed partial class Layout : Java.Lang.Object
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}
