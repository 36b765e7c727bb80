// Stand-in for AndroidX RecyclerView (AndroidX.RecyclerView.Widget): the view shows one item view per adapter
// position, made by the adapter's view holders and bound on the UI thread after each change (as a layout pass does);
// holders are kept and bound again when the data changes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
	public partial class RecyclerView : ViewGroup
	{
		Adapter adapter;
		LayoutManager layout;
		readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
		readonly List<ViewHolder> holders = new List<ViewHolder>();

		public RecyclerView(Context context) : base(context)
		{
		}

		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual void SetAdapter(Adapter adapter)
		{
			if (this.adapter != null)
				this.adapter.Changed -= RequestLayout;
			this.adapter = adapter;
			holders.Clear();
			if (adapter != null)
				adapter.Changed += RequestLayout;
			RequestLayout();
		}

		public virtual void SetLayoutManager(LayoutManager layout)
		{
			this.layout = layout;
			RequestLayout();
		}

		public virtual void AddItemDecoration(ItemDecoration decor)
		{
			decorations.Add(decor);
		}

		void RequestLayout()
		{
			StandIn.Device.Post(Layout);
		}

		/// <summary>Without a layout manager a RecyclerView shows nothing, as on Android.</summary>
		void Layout()
		{
			RemoveAllViews();
			if (adapter == null || layout == null)
				return;
			int count = adapter.ItemCount;
			while (holders.Count > count) {
				holders[holders.Count - 1].position = -1;
				holders.RemoveAt(holders.Count - 1);
			}
			for (int i = 0; i < count; i++) {
				if (i == holders.Count)
					holders.Add(adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i)));
				ViewHolder holder = holders[i];
				holder.position = i;
				adapter.OnBindViewHolder(holder, i);
				AddView(holder.ItemView);
			}
		}

		internal override string DescribeState()
		{
			return ChildCount + " items";
		}

		public abstract partial class Adapter : Java.Lang.Object
		{
			internal event Action Changed;

			protected Adapter()
			{
			}

			public abstract int ItemCount { get; }

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public virtual int GetItemViewType(int position)
			{
				return 0;
			}

			public void NotifyDataSetChanged()
			{
				Changed?.Invoke();
			}
		}

		public abstract partial class ViewHolder : Java.Lang.Object
		{
			internal int position = -1;

			protected ViewHolder(View itemView)
			{
				if (itemView == null)
					throw new Java.Lang.IllegalArgumentException("itemView may not be null");
				ItemView = itemView;
			}

			public View ItemView { get; }

			/// <summary>The position the holder is bound to now (-1 when it shows none).</summary>
			public int AdapterPosition
			{
				get { return position; }
			}
		}

		public abstract partial class LayoutManager : Java.Lang.Object
		{
		}

		public abstract partial class ItemDecoration : Java.Lang.Object
		{
		}
	}

	/// <summary>Lays items out one under another (the stand-in's only arrangement).</summary>
	public partial class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context context)
		{
		}
	}

	/// <summary>A line between items; nothing is drawn here.</summary>
	public partial class DividerItemDecoration : RecyclerView.ItemDecoration
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		readonly int orientation;

		public DividerItemDecoration(Context context, int orientation)
		{
			if (orientation != Horizontal && orientation != Vertical)
				throw new Java.Lang.IllegalArgumentException("Invalid orientation. It should be either HORIZONTAL or VERTICAL");
			this.orientation = orientation;
		}
	}
}
