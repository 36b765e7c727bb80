// Stand-in for Android's adapter widgets and the remaining plain widgets (Android.Widget): AdapterView, ListView, Spinner,
// BaseAdapter, ArrayAdapter, ArrayAdapter<T>; ScrollView, ImageView, ImageButton, ProgressBar, RelativeLayout.
// A list shows one row per adapter item (rows made by the adapter on the UI thread, as a layout pass would); the
// device's user taps a row for ItemClick. A spinner shows its selected item; tapping it opens the drop-down (a dialog
// on the device's screen) where the user picks an item, which raises ItemSelected.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public partial interface IListAdapter : IAdapter
	{
	}

	public partial interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;

		protected BaseAdapter()
		{
		}

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			return GetView(position, convertView, parent);
		}

		/// <summary>The views showing the adapter's items are made again.</summary>
		public virtual void NotifyDataSetChanged()
		{
			Changed?.Invoke();
		}
	}

	/// <summary>Items shown by ToString in a text view: the layout's root, or its view with id android:id/text1.</summary>
	public partial class ArrayAdapter : BaseAdapter
	{
		readonly int resource;
		int dropDownResource;
		readonly IList<object> objects;

		internal ArrayAdapter(Context context, int resource)
		{
			Context = context;
			this.resource = dropDownResource = resource;
		}

		internal ArrayAdapter(Context context, int resource, IList<object> objects) : this(context, resource)
		{
			this.objects = objects;
		}

		public Context Context { get; }

		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
		{
			return new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId).Cast<object>().ToList());
		}

		public virtual void SetDropDownViewResource(int resource)
		{
			dropDownResource = resource;
		}

		internal virtual int ItemCount
		{
			get { return objects.Count; }
		}

		internal virtual object ItemAt(int position)
		{
			return objects[position];
		}

		public override int Count
		{
			get { return ItemCount; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			object item = ItemAt(position);
			return item as Java.Lang.Object ?? (item == null ? null : new Java.Lang.Boxed(item));
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return ViewFromResource(position, convertView, parent, resource);
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			return ViewFromResource(position, convertView, parent, dropDownResource);
		}

		View ViewFromResource(int position, View convertView, ViewGroup parent, int layout)
		{
			View view = convertView ?? LayoutInflater.From(Context).Inflate(layout, parent, false);
			var text = view as TextView ?? view.FindViewById<TextView>(StandIn.ResourceTable.IdOf("android:id", "text1"));
			if (text == null)
				throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
			object item = ItemAt(position);
			// A null item shows the text "null" here, whereas Android's ArrayAdapter calls
			// toString on it and fails with NullPointerException.
			text.Text = item?.ToString() ?? "null";
			return view;
		}
	}

	public partial class ArrayAdapter<T> : ArrayAdapter
	{
		readonly IList<T> items;

		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId)
		{
			items = objects;
		}

		public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId)
		{
			items = objects;
		}

		internal override int ItemCount
		{
			get { return items.Count; }
		}

		internal override object ItemAt(int position)
		{
			return items[position];
		}

		public new T GetItem(int position)
		{
			return items[position];
		}
	}

	public abstract partial class AdapterView : ViewGroup
	{
		internal int selected = -1;

		protected AdapterView(Context context) : base(context)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal abstract IAdapter RawAdapter { get; }

		public virtual Java.Lang.Object SelectedItem
		{
			get {
				IAdapter adapter = RawAdapter;
				return adapter == null || selected < 0 || selected >= adapter.Count ? null : adapter.GetItem(selected);
			}
		}

		public virtual int SelectedItemPosition
		{
			get { return selected; }
		}

		/// <summary>A tap on the item's row: the ItemClick listeners get it.</summary>
		public bool PerformItemClick(View view, int position, long id)
		{
			var handler = ItemClick;
			if (handler == null)
				return false;
			handler(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		internal void RaiseItemSelected(int position)
		{
			IAdapter adapter = RawAdapter;
			if (adapter == null || position < 0 || position >= adapter.Count)
				return;
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, adapter.GetItemId(position)));
		}

		/// <summary>Rows are made on the UI thread after the change, as the next layout pass makes them.</summary>
		internal void RequestLayout()
		{
			StandIn.Device.Post(Layout);
		}

		internal abstract void Layout();

		internal void Observe(IAdapter old, IAdapter adapter)
		{
			var o = old as BaseAdapter;
			if (o != null)
				o.Changed -= RequestLayout;
			var n = adapter as BaseAdapter;
			if (n != null)
				n.Changed += RequestLayout;
		}

		public partial class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }

			public View View { get; }

			public int Position { get; }

			public long Id { get; }
		}

		public partial class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }

			public View View { get; }

			public int Position { get; }

			public long Id { get; }
		}
	}

	public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		T adapter;

		protected AdapterView(Context context) : base(context)
		{
		}

		public virtual T Adapter
		{
			get { return adapter; }
			set {
				Observe(adapter, value);
				adapter = value;
				AdapterChanged();
				RequestLayout();
			}
		}

		internal override IAdapter RawAdapter
		{
			get { return adapter; }
		}

		internal virtual void AdapterChanged()
		{
		}
	}

	/// <summary>One row per item, each tappable.</summary>
	public partial class ListView : AdapterView<IListAdapter>
	{
		public ListView(Context context) : base(context)
		{
		}

		public ListView(Context context, IAttributeSet attrs) : base(context)
		{
		}

		internal override void Layout()
		{
			RemoveAllViews();
			IListAdapter adapter = Adapter;
			if (adapter == null)
				return;
			for (int i = 0; i < adapter.Count; i++) {
				int position = i;
				// Every item gets a row at once, with no recycled convertView, whereas Android's
				// ListView makes rows only for the visible part and reuses rows scrolled off
				// screen.
				View row = adapter.GetView(position, null, this);
				row.Click += (s, e) => PerformItemClick(row, position, adapter.GetItemId(position));
				AddView(row);
			}
		}

		internal override string DescribeState()
		{
			return ChildCount + " rows";
		}
	}

	/// <summary>Shows the selected item; a tap opens the drop-down list on the device's screen.</summary>
	public partial class Spinner : AdapterView<ISpinnerAdapter>
	{
		public Spinner(Context context) : base(context)
		{
			Click += (s, e) => ShowDropDown();
		}

		public Spinner(Context context, IAttributeSet attrs) : this(context)
		{
		}

		/// <summary>A new adapter selects its first item (none when empty), reported once laid out.</summary>
		internal override void AdapterChanged()
		{
			selected = Adapter != null && Adapter.Count > 0 ? 0 : -1;
			int reported = selected;
			StandIn.Device.Post(() => {
				if (selected == reported)
					RaiseItemSelected(reported);
			});
		}

		public virtual void SetSelection(int position)
		{
			if (position == selected)
				return;
			selected = position;
			RequestLayout();
			StandIn.Device.Post(() => {
				if (selected == position)
					RaiseItemSelected(position);
			});
		}

		internal override void Layout()
		{
			RemoveAllViews();
			ISpinnerAdapter adapter = Adapter;
			if (adapter != null && selected >= 0 && selected < adapter.Count)
				AddView(adapter.GetView(selected, null, this));
		}

		void ShowDropDown()
		{
			ISpinnerAdapter adapter = Adapter;
			if (adapter == null || adapter.Count == 0)
				return;
			var rows = new string[adapter.Count];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = Texts(adapter.GetDropDownView(i, null, this));
			// The drop-down is a dialog of the rows' texts, not of the adapter's drop-down views.
			// Android's default dropdown mode shows those views in a popup under the spinner.
			var dialog = new Android.App.Dialog(Context);
			dialog.items = rows;
			dialog.choiceMode = StandIn.ChoiceMode.List;
			dialog.itemHandler = (s, e) => SetSelection(e.Which);
			dialog.Show();
		}

		static string Texts(View view)
		{
			var text = view as TextView;
			if (text != null)
				return text.Text;
			var group = view as ViewGroup;
			return group == null ? "" : string.Join(" ", group.children.Where(c => c.Visibility == ViewStates.Visible).Select(Texts).Where(t => t.Length > 0));
		}

		internal override string DescribeState()
		{
			return "selected " + selected + " of " + (Adapter == null ? 0 : Adapter.Count);
		}
	}

	public partial class ScrollView : FrameLayout
	{
		internal bool atBottom;

		public ScrollView(Context context) : base(context)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual bool FullScroll(FocusSearchDirection direction)
		{
			atBottom = direction == FocusSearchDirection.Down;
			return true;
		}

		internal override string DescribeState()
		{
			return atBottom ? "scrolled to the end" : null;
		}
	}

	public partial class ImageView : View
	{
		internal int image;

		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual void SetImageResource(int resId)
		{
			image = resId;
		}

		internal override void ApplyAttributes(StandIn.LayoutAttributes a)
		{
			base.ApplyAttributes(a);
			string src = a.Get("src");
			if (src != null && src.StartsWith("@") && src.Contains("/"))
				image = StandIn.ResourceTable.IdOf(src.Substring(1, src.IndexOf('/') - 1).Replace("+", ""), src.Substring(src.IndexOf('/') + 1));
		}

		internal override string DescribeState()
		{
			if (image == 0 || image == -1)
				return null;
			try {
				var name = StandIn.ResourceTable.NameOf(image);
				return "@" + name.Key + "/" + name.Value;
			}
			catch (Exception) {
				return "#" + image;
			}
		}
	}

	public partial class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public partial class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal override string DescribeState()
		{
			return "busy";
		}
	}

	public partial class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
