// Stand-in for the Android platform: AndroidX AppCompat's action bar and the options menu inflater
// (menu items read from the app's Resources/menu XML). Only the members the app calls.
using System.Xml;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public abstract partial class ActionBar : Java.Lang.Object
    {
        internal bool DisplayHomeAsUp, ShowHome, HomeButtonEnabled;
        internal int Icon;

        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
        public abstract void SetDisplayShowHomeEnabled(bool showHome);
        public virtual void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }
        public abstract void SetIcon(int resId);
    }

    sealed class ActionBarImpl : ActionBar
    {
        public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUp = showHomeAsUp;
        }

        public override void SetDisplayShowHomeEnabled(bool showHome)
        {
            ShowHome = showHome;
        }

        public override void SetIcon(int resId)
        {
            Icon = resId;
        }
    }

    public partial class AppCompatActivity
    {
        ActionBar supportActionBar;

        /// <summary>The theme of the app gives every AppCompat activity an action bar.</summary>
        public virtual ActionBar SupportActionBar => supportActionBar ?? (supportActionBar = new ActionBarImpl());
    }
}

namespace Android.Views
{
    public partial class MenuInflater : Java.Lang.Object
    {
        readonly Android.Content.Context context;

        internal MenuInflater(Android.Content.Context context)
        {
            this.context = context;
        }

        public virtual void Inflate(int menuRes, IMenu menu)
        {
            var items = StandIn.ResourceTable.LoadXml(menuRes, "menu").GetElementsByTagName("item");
            const string ns = "http://schemas.android.com/apk/res/android";
            // Every item element, nested ones too, goes flat into this menu with group 0 and order
            // 0, unlike Android, which builds submenus and reads the group and order attributes.
            foreach (XmlElement item in items)
            {
                string id = item.GetAttribute("id", ns);
                ((StandIn.Menu)menu).Add(0, StandIn.ResourceTable.IdOf("id", id.Substring(id.IndexOf('/') + 1)), 0,
                    StandIn.ResourceTable.Resolve(item.GetAttribute("title", ns)));
            }
        }
    }
}

namespace Android.App
{
    public partial class Activity
    {
        public virtual Android.Views.MenuInflater MenuInflater => new Android.Views.MenuInflater(this);
    }
}
