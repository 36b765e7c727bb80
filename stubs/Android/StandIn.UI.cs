// Stand-in for Android's window side of activities: the options menu, the parts of an alert dialog
// (button bar, item list), and the fragment manager that hosts fragments in an activity (both the
// platform's and AndroidX's), running their lifecycle with the activity's.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    // ---------------------------------------------------------------- options menu

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        readonly Context context;
        internal readonly List<MenuItem> items = new List<MenuItem>();

        internal Menu(Context context)
        {
            this.context = context;
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
        {
            return Add(groupId, itemId, order, context.GetString(titleRes));
        }

        internal MenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem { GroupId = groupId, ItemId = itemId, Order = order, Title = title };
            items.Add(item);
            return item;
        }

        public void SetGroupEnabled(int group, bool enabled)
        {
            foreach (var i in items.Where(i => i.GroupId == group))
                i.Enabled = enabled;
        }

        /// <summary>An item by id; home/up is the action bar's own item.</summary>
        internal IMenuItem Find(int itemId)
        {
            var item = items.FirstOrDefault(i => i.ItemId == itemId && i.Visible);
            if (item != null && !item.Enabled)
                throw new InvalidOperationException("Menu item " + item.Title + " is disabled");
            if (item == null && itemId == Android.Resource.Id.Home)
                item = new MenuItem { ItemId = itemId, Title = "Navigate up" };
            return item;
        }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal int GroupId;
        internal int Order;
        internal string Title;
        internal bool Enabled = true;
        internal bool Visible = true;
        internal int Icon;
        internal ColorStateList IconTint;
        internal ShowAsAction ShowAs;

        public int ItemId { get; internal set; }

        public IMenuItem SetIcon(int iconRes)
        {
            Icon = iconRes;
            return this;
        }

        public IMenuItem SetIconTintList(ColorStateList tint)
        {
            IconTint = tint;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
            ShowAs = actionEnum;
        }
    }

    // ---------------------------------------------------------------- dialogs

    internal enum ChoiceMode
    {
        None,
        List,
        Single,
        Multiple,
    }

    internal sealed class DialogWindow : Window
    {
    }

    /// <summary>A button of an alert dialog: its text, its listener and, once shown, its view in the
    /// button bar.</summary>
    internal sealed class DialogButton
    {
        internal DialogButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            Text = text;
            Handler = handler;
        }

        internal string Text { get; }

        internal EventHandler<DialogClickEventArgs> Handler { get; }

        internal Button View { get; set; }

        /// <summary>The bar as the platform lays it out: neutral, a spacer, negative, positive; buttons
        /// without text are gone.</summary>
        internal static LinearLayout BuildBar(Dialog d)
        {
            var bar = new LinearLayout(d.context);
            int[] order = { (int)DialogButtonType.Neutral, 0, (int)DialogButtonType.Negative, (int)DialogButtonType.Positive };
            foreach (int which in order)
            {
                if (which == 0)
                {
                    bar.AddView(new View(d.context));
                    continue;
                }
                var button = new Button(d.context);
                DialogButton b;
                if (d.buttons.TryGetValue(which, out b))
                {
                    button.Text = b.Text;
                    b.View = button;
                    int w = which;
                    button.Click += (s, e) => d.OnButton(w);
                }
                else
                    button.Visibility = ViewStates.Gone;
                bar.AddView(button);
            }
            return bar;
        }
    }

    /// <summary>What an AlertDialog.Builder collects, put into the dialog by Create.</summary>
    internal sealed class DialogSpec
    {
        internal string Title;
        internal string Message;
        internal int Icon;
        internal bool Cancelable = true;
        internal View View;
        internal readonly Dictionary<int, DialogButton> Buttons = new Dictionary<int, DialogButton>();
        string[] items;
        ChoiceMode mode;
        bool[] checkedItems;
        int checkedItem = -1;
        EventHandler<DialogClickEventArgs> itemHandler;
        EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;

        internal void SetItems(string[] items, ChoiceMode mode, bool[] checkedItems, int checkedItem, EventHandler<DialogClickEventArgs> itemHandler, EventHandler<DialogMultiChoiceClickEventArgs> multiHandler)
        {
            this.items = items;
            this.mode = mode;
            this.checkedItems = checkedItems;
            this.checkedItem = checkedItem;
            this.itemHandler = itemHandler;
            this.multiHandler = multiHandler;
        }

        internal void ApplyTo(Dialog d)
        {
            d.title = Title;
            d.message = Message;
            d.icon = Icon;
            d.cancelable = Cancelable;
            d.view = View;
            d.items = items;
            d.choiceMode = mode;
            d.checkedItems = checkedItems;
            d.checkedItem = checkedItem;
            d.itemHandler = itemHandler;
            d.multiHandler = multiHandler;
            foreach (var kv in Buttons)
                d.buttons[kv.Key] = kv.Value;
        }

        /// <summary>A tap on an item: a plain list reports it and closes; a single choice checks it
        /// and reports it; a multiple choice toggles it and reports its new state.</summary>
        internal static void PickItem(Dialog d, int index)
        {
            if (d.items == null || index < 0 || index >= d.items.Length)
                throw new InvalidOperationException("The dialog has no item " + index);
            switch (d.choiceMode)
            {
                case ChoiceMode.List:
                    d.itemHandler?.Invoke(d, new DialogClickEventArgs(index));
                    d.Dismiss();
                    break;
                case ChoiceMode.Single:
                    d.checkedItem = index;
                    d.itemHandler?.Invoke(d, new DialogClickEventArgs(index));
                    break;
                case ChoiceMode.Multiple:
                    d.checkedItems[index] = !d.checkedItems[index];
                    d.multiHandler?.Invoke(d, new DialogMultiChoiceClickEventArgs(index, d.checkedItems[index]));
                    break;
            }
        }
    }

    // ---------------------------------------------------------------- fragments

    /// <summary>What a fragment manager drives (both fragment kinds implement it).</summary>
    internal interface IHostedFragment
    {
        FragmentRecord Record { get; set; }

        void Attach(Activity host);

        void Detach();

        void Create();

        View CreateView(ViewGroup container);

        void Start();

        void Resume();

        void DestroyView();

        void Destroy();
    }

    internal sealed class FragmentRecord
    {
        internal IHostedFragment Fragment;
        internal string Tag;
        internal int ContainerId;
        internal string Who;
        internal View View;
        internal int Stage;
    }

    /// <summary>The fragments of one activity. Stages: 0 none, 1 created, 2 view made, 3 started,
    /// 4 resumed; they follow the activity's state.</summary>
    internal sealed class FragmentStore
    {
        readonly Activity host;
        readonly List<FragmentRecord> records = new List<FragmentRecord>();
        static int lastWho;
        PlatformFragmentManager platform;
        SupportFragmentManager support;

        internal FragmentStore(Activity host)
        {
            this.host = host;
        }

        internal Android.App.FragmentManager PlatformManager
        {
            get { return platform ?? (platform = new PlatformFragmentManager(this)); }
        }

        internal AndroidX.Fragment.App.FragmentManager SupportManager
        {
            get { return support ?? (support = new SupportFragmentManager(this)); }
        }

        int HostStage
        {
            get
            {
                switch (host.state)
                {
                    case Android.App.ActivityState.Created:
                    case Android.App.ActivityState.Stopped:
                        return 2;
                    case Android.App.ActivityState.Started:
                    case Android.App.ActivityState.Paused:
                        return 3;
                    case Android.App.ActivityState.Resumed:
                        return 4;
                    default:
                        return 0;
                }
            }
        }

        internal IEnumerable<FragmentRecord> Records
        {
            get { return records.ToList(); }
        }

        internal IHostedFragment FindByTag(string tag)
        {
            return records.LastOrDefault(r => r.Tag == tag)?.Fragment;
        }

        internal IHostedFragment FindByWho(string who)
        {
            return records.FirstOrDefault(r => r.Who == who)?.Fragment;
        }

        /// <summary>Runs a committed transaction on the UI thread, as the platform does.</summary>
        internal int Commit(List<Action> ops)
        {
            // No saved instance state is checked, so a commit here never throws as Android's
            // commit does after onSaveInstanceState; operations queued for an activity that is
            // destroyed before they run are dropped silently.
            Device.Post(() =>
            {
                if (host.state != Android.App.ActivityState.Destroyed)
                    foreach (var op in ops)
                        op();
            });
            // This always returns 0, whereas Android returns a negative number unless the
            // transaction was added to the back stack.
            return 0;
        }

        internal void Add(IHostedFragment f, string tag, int containerId)
        {
            var r = new FragmentRecord { Fragment = f, Tag = tag, ContainerId = containerId, Who = "fragment:" + (++lastWho) };
            f.Record = r;
            records.Add(r);
            MoveTo(r, HostStage);
        }

        internal void Replace(int containerId, IHostedFragment f, string tag)
        {
            foreach (var r in records.Where(r => r.ContainerId == containerId).ToList())
                Remove(r.Fragment);
            Add(f, tag, containerId);
        }

        internal void Remove(IHostedFragment f)
        {
            FragmentRecord r = f.Record;
            if (r == null || !records.Contains(r))
                return;
            records.Remove(r);
            if (r.Stage >= 2)
            {
                f.DestroyView();
                (r.View?.Parent as ViewGroup)?.children.Remove(r.View);
            }
            if (r.Stage >= 1)
            {
                f.Destroy();
                f.Detach();
            }
            f.Record = null;
        }

        void MoveTo(FragmentRecord r, int stage)
        {
            IHostedFragment f = r.Fragment;
            if (r.Stage < 1 && stage >= 1)
            {
                f.Attach(host);
                f.Create();
                r.Stage = 1;
            }
            if (r.Stage < 2 && stage >= 2)
            {
                var container = r.ContainerId != 0 ? host.FindViewById(r.ContainerId) as ViewGroup : null;
                if (r.ContainerId != 0 && container == null)
                    throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + r.ContainerId.ToString("x") + " for fragment " + f);
                r.View = f.CreateView(container);
                if (r.View != null && container != null)
                    container.AddView(r.View);
                r.Stage = 2;
            }
            if (r.Stage < 3 && stage >= 3)
            {
                f.Start();
                r.Stage = 3;
            }
            if (r.Stage < 4 && stage >= 4)
            {
                f.Resume();
                r.Stage = 4;
            }
            // Moving down only lowers the recorded stage, and no pause or stop callback reaches
            // the fragment; on Android, fragments get onPause and onStop along with their
            // activity.
            if (stage < r.Stage && stage >= 2)
                r.Stage = stage;
        }

        void MoveAll()
        {
            foreach (var r in records.ToList())
                MoveTo(r, HostStage);
        }

        internal void HostCreated()
        {
            MoveAll();
        }

        internal void HostStarted()
        {
            MoveAll();
        }

        internal void HostResumed()
        {
            MoveAll();
        }

        internal void HostPaused()
        {
            MoveAll();
        }

        internal void HostStopped()
        {
            MoveAll();
        }

        internal void HostDestroyed()
        {
            foreach (var r in records.ToList())
                Remove(r.Fragment);
        }
    }

    /// <summary>The dialog part of a DialogFragment (either kind).</summary>
    internal sealed class DialogFragmentCore
    {
        readonly IHostedFragment owner;
        bool cancelable = true;
        bool dismissed;

        internal DialogFragmentCore(IHostedFragment owner)
        {
            this.owner = owner;
        }

        internal Dialog Dialog { get; set; }

        internal bool Cancelable
        {
            get { return cancelable; }
            set
            {
                cancelable = value;
                Dialog?.SetCancelable(value);
            }
        }

        internal void Hook(Action onCancel)
        {
            if (Dialog == null)
                return;
            Dialog.cancelListener = onCancel;
            Dialog.dismissListener = () =>
            {
                if (!dismissed)
                    Dismiss();
            };
        }

        internal void ShowDialog()
        {
            if (Dialog == null || dismissed)
                return;
            Dialog.SetCancelable(cancelable);
            Dialog.Show();
        }

        /// <summary>Closes the dialog and removes the fragment (on the UI thread).</summary>
        internal void Dismiss()
        {
            if (dismissed)
                return;
            dismissed = true;
            Dialog?.Dismiss();
            FragmentRecord r = owner.Record;
            if (r != null)
                Device.Post(() => Store(r)?.Remove(owner));
        }

        static FragmentStore Store(FragmentRecord r)
        {
            foreach (var a in Device.Activities)
                if (a.fragments.Records.Contains(r))
                    return a.fragments;
            return null;
        }

        internal void DestroyDialog()
        {
            if (Dialog == null)
                return;
            Dialog.dismissListener = null;
            Dialog.Dismiss();
            Dialog = null;
        }
    }

    internal sealed class PlatformFragmentManager : Android.App.FragmentManager
    {
        readonly FragmentStore store;

        internal PlatformFragmentManager(FragmentStore store)
        {
            this.store = store;
        }

        public override Android.App.FragmentTransaction BeginTransaction()
        {
            return new Transaction(store);
        }

        sealed class Transaction : Android.App.FragmentTransaction
        {
            readonly FragmentStore store;
            readonly List<Action> ops = new List<Action>();

            internal Transaction(FragmentStore store)
            {
                this.store = store;
            }

            public override int Commit()
            {
                return store.Commit(ops);
            }

            public override Android.App.FragmentTransaction Replace(int containerViewId, Android.App.Fragment fragment)
            {
                ops.Add(() => store.Replace(containerViewId, fragment, null));
                return this;
            }

            internal override Android.App.FragmentTransaction Add(Android.App.Fragment fragment, string tag)
            {
                ops.Add(() => store.Add(fragment, tag, 0));
                return this;
            }
        }
    }

    internal sealed class SupportFragmentManager : AndroidX.Fragment.App.FragmentManager
    {
        internal readonly FragmentStore store;

        internal SupportFragmentManager(FragmentStore store)
        {
            this.store = store;
        }

        public override AndroidX.Fragment.App.FragmentTransaction BeginTransaction()
        {
            return new Transaction(store);
        }

        public override AndroidX.Fragment.App.Fragment FindFragmentByTag(string tag)
        {
            return store.FindByTag(tag) as AndroidX.Fragment.App.Fragment;
        }

        public override void PutFragment(Bundle bundle, string key, AndroidX.Fragment.App.Fragment fragment)
        {
            FragmentRecord r = ((IHostedFragment)fragment).Record;
            if (r == null)
                throw new Java.Lang.IllegalStateException("Fragment " + fragment + " is not currently in the FragmentManager");
            bundle.values[key] = r.Who;
        }

        public override AndroidX.Fragment.App.Fragment GetFragment(Bundle bundle, string key)
        {
            string who = bundle.Get<string>(key, null);
            if (who == null)
                return null;
            var f = store.FindByWho(who) as AndroidX.Fragment.App.Fragment;
            if (f == null)
                throw new Java.Lang.IllegalStateException("Fragment no longer exists for key " + key + ": unique id " + who);
            return f;
        }

        internal sealed class Transaction : AndroidX.Fragment.App.FragmentTransaction
        {
            readonly FragmentStore store;
            internal readonly List<Action> ops = new List<Action>();

            internal Transaction(FragmentStore store)
            {
                this.store = store;
            }

            public override AndroidX.Fragment.App.FragmentTransaction Add(AndroidX.Fragment.App.Fragment fragment, string tag)
            {
                ops.Add(() => store.Add(fragment, tag, 0));
                return this;
            }

            public override int CommitAllowingStateLoss()
            {
                return store.Commit(ops);
            }
        }
    }
}
