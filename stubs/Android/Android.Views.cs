// Stand-in for Android.Views: View and ViewGroup as a tree the device shows and acts on,
// LayoutInflater building views from the app's Resources/layout XML, the options menu, Window,
// ContextThemeWrapper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Top = 48,
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysVisible = 5,
    }

    public enum FocusSearchDirection
    {
        Down = 130,
    }

    public enum ShowAsAction
    {
        Always = 2,
    }

    public partial interface IViewParent : IJavaObject
    {
    }

    public partial class View : Java.Lang.Object
    {
        internal int id = -1;
        internal string idName;
        ViewStates visibility;

        public View(Context context)
        {
            Context = context;
            Enabled = true;
        }

        /// <summary>
        /// The attribute set and style arguments are ignored. Layout attributes reach the view
        /// through ApplyAttributes instead.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected View(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Enabled = true;
        }

        public Context Context { get; }

        public IViewParent Parent { get; internal set; }

        public virtual ViewStates Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        public virtual bool Enabled { get; set; }

        public virtual bool Selected { get; set; }

        public virtual Java.Lang.Object Tag { get; set; }

        public virtual Drawable Background { get; set; }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click;

        /// <summary>Runs the click listeners, as a tap on the view does.</summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return id != -1 && this.id == id ? this : null;
        }

        /// <summary>No screen to draw on: there is nothing to redraw.</summary>
        public virtual void Invalidate()
        {
        }

        /// <summary>Queues the action on the UI thread.</summary>
        public bool Post(Action action)
        {
            StandIn.Device.Post(action);
            return true;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            Background = new Drawable(color.ToString());
        }

        /// <summary>Takes the attributes of its layout element (id, visibility, enabled; subclasses add theirs).</summary>
        internal virtual void ApplyAttributes(StandIn.LayoutAttributes a)
        {
            string idRef = a.Get("id");
            if (idRef != null)
            {
                idName = idRef.Substring(idRef.IndexOf('/') + 1);
                id = StandIn.ResourceTable.IdOf(idRef.StartsWith("@android:") ? "android:id" : "id", idName);
            }
            switch (a.Get("visibility"))
            {
                case "invisible":
                    Visibility = ViewStates.Invisible;
                    break;
                case "gone":
                    Visibility = ViewStates.Gone;
                    break;
            }
            if (a.Get("enabled") == "false")
                Enabled = false;
        }

        /// <summary>Shown on the device's screen after the type and id: the view's text, state.</summary>
        internal virtual string DescribeState()
        {
            return null;
        }

        /// <summary>Visible on screen: it and every parent visible.</summary>
        internal bool IsShown
        {
            get
            {
                View v = this;
                while (v != null)
                {
                    if (v.Visibility != ViewStates.Visible)
                        return false;
                    // The walk ends with true at a view without a parent, so a detached view
                    // counts as shown here. Android's isShown returns false unless the chain
                    // reaches the window.
                    v = v.Parent as View;
                }
                return true;
            }
        }
    }

    public abstract partial class ViewGroup : View, IViewParent
    {
        internal readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual int ChildCount
        {
            get { return children.Count; }
        }

        public virtual View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual void AddView(View child)
        {
            // A child that already has a parent is taken without complaint and also stays in its
            // old parent's list, while Android throws IllegalStateException for it.
            if (child.LayoutParameters == null)
                child.LayoutParameters = GenerateDefaultLayoutParams();
            child.Parent = this;
            children.Add(child);
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in children)
                c.Parent = null;
            children.Clear();
        }

        internal virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        internal override View FindViewTraversal(int id)
        {
            var me = base.FindViewTraversal(id);
            if (me != null)
                return me;
            foreach (var c in children.ToList())
            {
                var v = c.FindViewTraversal(id);
                if (v != null)
                    return v;
            }
            return null;
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public abstract partial class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new StandIn.LayoutInflaterImpl(context);
        }

        public virtual View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = StandIn.LayoutBuilder.Inflate(Context, resource, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public partial interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);

        void SetGroupEnabled(int group, bool enabled);
    }

    public partial interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetIconTintList(ColorStateList tint);

        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public abstract partial class Window : Java.Lang.Object
    {
        internal SoftInput softInputMode;

        public virtual void SetSoftInputMode(SoftInput mode)
        {
            softInputMode = mode;
        }
    }

    public partial class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(null)
        {
        }

        /// <summary>
        /// The theme resource is ignored here, whereas Android applies it to the wrapped context.
        /// </summary>
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>Placeholder: the namespace is imported, none of its types is used.</summary>
    internal static class Placeholder
    {
    }
}
