// Stand-in for AndroidX ViewPager (AndroidX.ViewPager.Widget.ViewPager, PagerAdapter), AndroidX's FragmentPagerAdapter
// and Material's TabLayout (Google.Android.Material.Tabs). The pager's pages are the adapter's fragments, added to the
// activity's fragment manager into the pager (their views become its children) when the pager is laid out on the UI
// thread; the current page is the one shown. The tab layout shows one tab per page; the device's user taps a tab to
// show its page.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
	public abstract partial class PagerAdapter : Java.Lang.Object
	{
		protected PagerAdapter()
		{
		}

		protected PagerAdapter(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public abstract int Count { get; }

		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
		{
			return null;
		}

		/// <summary>Puts the page for the position into the container.</summary>
		internal abstract void InstantiateItem(ViewGroup container, int position);
	}

	public partial class ViewPager : ViewGroup
	{
		PagerAdapter adapter;
		int current;
		int offscreenPageLimit = 1;
		internal event Action<int> PageSelected;
		internal event Action AdapterChanged;

		public ViewPager(Context context) : base(context)
		{
		}

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual PagerAdapter Adapter
		{
			get { return adapter; }
			set {
				adapter = value;
				current = 0;
				AdapterChanged?.Invoke();
				StandIn.Device.Post(Populate);
			}
		}

		public virtual int CurrentItem
		{
			get { return current; }
			set {
				int item = adapter == null || adapter.Count == 0 ? 0 : Math.Max(0, Math.Min(value, adapter.Count - 1));
				if (item == current)
					return;
				current = item;
				PageSelected?.Invoke(item);
				StandIn.Device.Post(Populate);
			}
		}

		/// <summary>Pages kept on each side of the current one (at least 1, as on Android).</summary>
		public virtual int OffscreenPageLimit
		{
			get { return offscreenPageLimit; }
			set {
				offscreenPageLimit = Math.Max(1, value);
				StandIn.Device.Post(Populate);
			}
		}

		/// <summary>Makes the pages within the offscreen limit of the current one.</summary>
		void Populate()
		{
			if (adapter == null)
				return;
			int first = Math.Max(0, current - offscreenPageLimit);
			int last = Math.Min(adapter.Count - 1, current + offscreenPageLimit);
			for (int i = first; i <= last; i++)
				adapter.InstantiateItem(this, i);
		}

		internal override string DescribeState()
		{
			return "page " + current + (adapter == null ? "" : " of " + adapter.Count);
		}
	}
}

namespace AndroidX.Fragment.App
{
	using AndroidX.ViewPager.Widget;

	/// <summary>Each page is a fragment kept in the fragment manager once added (tag android:switcher:&lt;pager id&gt;:&lt;position&gt;).</summary>
	public abstract partial class FragmentPagerAdapter : PagerAdapter
	{
		readonly FragmentManager manager;

		protected FragmentPagerAdapter(FragmentManager fm)
		{
			manager = fm;
		}

		protected FragmentPagerAdapter(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public abstract Fragment GetItem(int position);

		internal override void InstantiateItem(ViewGroup container, int position)
		{
			if (container.id == -1)
				throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
			string tag = "android:switcher:" + container.id + ":" + position;
			if (manager.FindFragmentByTag(tag) != null)
				return;
			Fragment fragment = GetItem(position);
			if (((StandIn.IHostedFragment)fragment).Record != null)
				return;
			((StandIn.SupportFragmentManager)manager).store.Add(fragment, tag, container.id);
		}
	}
}

namespace Google.Android.Material.Tabs
{
	using global::Android.Widget;
	using AndroidX.ViewPager.Widget;

	public partial class TabLayout : FrameLayout
	{
		readonly List<Tab> tabs = new List<Tab>();
		ViewPager pager;

		public TabLayout(Context context) : base(context)
		{
		}

		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual int TabCount
		{
			get { return tabs.Count; }
		}

		public virtual Tab GetTabAt(int index)
		{
			return index >= 0 && index < tabs.Count ? tabs[index] : null;
		}

		/// <summary>One tab per page of the pager, titled by the adapter; made again when the pager gets another adapter.</summary>
		public virtual void SetupWithViewPager(ViewPager viewPager)
		{
			if (pager != null) {
				pager.AdapterChanged -= Rebuild;
				pager.PageSelected -= Select;
			}
			pager = viewPager;
			if (pager != null) {
				pager.AdapterChanged += Rebuild;
				pager.PageSelected += Select;
			}
			Rebuild();
		}

		void Rebuild()
		{
			tabs.Clear();
			RemoveAllViews();
			PagerAdapter adapter = pager?.Adapter;
			if (adapter == null)
				return;
			for (int i = 0; i < adapter.Count; i++) {
				var tab = new Tab(this, i, adapter.GetPageTitleFormatted(i)?.ToString());
				tabs.Add(tab);
				AddView(tab.view);
			}
			Select(pager.CurrentItem);
		}

		void Select(int position)
		{
			foreach (var tab in tabs)
				tab.view.Selected = tab.position == position;
		}

		internal void Tapped(Tab tab)
		{
			if (pager != null)
				pager.CurrentItem = tab.position;
		}

		public partial class Tab : Java.Lang.Object
		{
			readonly TabLayout parent;
			internal readonly int position;
			internal readonly LinearLayout view;
			readonly TextView title;
			View customView;

			internal Tab(TabLayout parent, int position, string text)
			{
				this.parent = parent;
				this.position = position;
				view = new LinearLayout(parent.Context);
				title = new TextView(parent.Context) { Text = text };
				view.AddView(title);
				view.Click += (s, e) => Select();
			}

			/// <summary>The tab shows the custom view in place of its title.</summary>
			public virtual Tab SetCustomView(View view)
			{
				customView = view;
				this.view.RemoveAllViews();
				this.view.AddView(view ?? title);
				return this;
			}

			public virtual View CustomView
			{
				get { return customView; }
			}

			/// <summary>Shows the tab's page, as a tap on the tab does.</summary>
			public void Select()
			{
				parent.Tapped(this);
			}
		}
	}
}
