// Stand-in for Android.App (core): Activity with its lifecycle driven by the device
// (StandIn.Device.Activities), Application, the manifest attributes, Dialog, AlertDialog,
// ProgressDialog, date and time pickers (shown to the device's user, StandIn.Device.Dialogs), and the
// platform Fragment, DialogFragment and FragmentManager.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    public partial class Activity : ContextThemeWrapper
    {
        internal ActivityState state;
        internal bool finishing;
        internal Activity caller;
        internal int requestCode = -1;
        internal FrameLayout content;
        internal StandIn.Menu menu;
        internal readonly StandIn.FragmentStore fragments;
        internal bool hasFocus;

        public Activity()
        {
            fragments = new StandIn.FragmentStore(this);
        }

        public Intent Intent { get; set; }

        public string Title { get; set; }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            content = new FrameLayout(this);
            OnCreate(savedInstanceState);
            state = ActivityState.Created;
            fragments.HostCreated();
        }

        internal void PerformStart()
        {
            // Start runs no OnStart callback in this stub, unlike Android, which calls onStart on
            // the activity between onCreate and onResume. Here only the state and the hosted
            // fragments move forward.
            state = ActivityState.Started;
            fragments.HostStarted();
        }

        internal void PerformResume()
        {
            OnResume();
            state = ActivityState.Resumed;
            fragments.HostResumed();
            if (menu == null)
            {
                menu = new StandIn.Menu(this);
                OnCreateOptionsMenu(menu);
            }
        }

        internal void PerformPause()
        {
            fragments.HostPaused();
            OnPause();
            state = ActivityState.Paused;
        }

        internal void PerformStop()
        {
            if (!finishing)
                OnSaveInstanceState(new Bundle());
            fragments.HostStopped();
            OnStop();
            state = ActivityState.Stopped;
        }

        internal void PerformDestroy()
        {
            fragments.HostDestroyed();
            OnDestroy();
            state = ActivityState.Destroyed;
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        internal void PerformWindowFocusChanged(bool focus)
        {
            if (focus != hasFocus)
            {
                hasFocus = focus;
                OnWindowFocusChanged(focus);
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>Back: finishes the activity.</summary>
        public virtual void OnBackPressed()
        {
            // Back only finishes in this stub, unlike Android, whose default first pops the
            // activity's fragment back stack and finishes only when there is nothing left to pop.
            Finish();
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public virtual View FindViewById(int id)
        {
            return content?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public virtual LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
                return LayoutInflater;
            return base.GetSystemService(name);
        }

        /// <summary>Runs the action at once on the UI thread, else queues it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (StandIn.Device.IsUiThread)
                action();
            else
                StandIn.Device.Post(action);
        }

        public override void StartActivity(Intent intent)
        {
            StandIn.Device.StartActivity(this, intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            StandIn.Device.StartActivity(this, intent, requestCode);
        }

        /// <summary>Leaves the screen: the device pauses, stops and destroys the activity and resumes
        /// the one below, handing it the result if it asked for one.</summary>
        public virtual void Finish()
        {
            finishing = true;
            StandIn.Device.Post(() => StandIn.Device.FinishActivity(this));
        }

        public virtual FragmentManager FragmentManager
        {
            get { return fragments.PlatformManager; }
        }
    }

    /// <summary>The app's process-wide context.</summary>
    public partial class Application : ContextWrapper
    {
        public Application() : base(null)
        {
        }

        public static Context Context
        {
            get { return StandIn.Device.App; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public bool MainLauncher { get; set; }

        public string Name { get; set; }

        public bool NoHistory { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    /// <summary>A window over the activity; while showing it is on the device's screen
    /// (StandIn.Device.Dialogs), where the user presses its buttons, picks its items or cancels it.</summary>
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Context context;
        internal string title;
        internal string message;
        internal int icon;
        internal bool cancelable = true;
        internal View view;
        internal string[] items;
        internal StandIn.ChoiceMode choiceMode;
        internal bool[] checkedItems;
        internal int checkedItem = -1;
        internal EventHandler<DialogClickEventArgs> itemHandler;
        internal EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;
        internal readonly SortedDictionary<int, StandIn.DialogButton> buttons = new SortedDictionary<int, StandIn.DialogButton>();
        internal LinearLayout buttonBar;
        internal Action cancelListener;
        internal Action dismissListener;
        Message dismissMessage;
        bool showing;
        bool cancelled;
        readonly Window window = new StandIn.DialogWindow();

        public Dialog(Context context) : this(context, 0)
        {
        }

        public Dialog(Context context, int themeResId)
        {
            // The theme argument is ignored in this stub, unlike Android, which styles the
            // dialog's window with the given theme.
            this.context = context;
        }

        public virtual bool IsShowing
        {
            get { return showing; }
        }

        public virtual Window Window
        {
            get { return window; }
        }

        public void SetTitle(string title)
        {
            this.title = title;
        }

        public virtual void SetCancelable(bool flag)
        {
            cancelable = flag;
        }

        public virtual void SetDismissMessage(Message msg)
        {
            // The message is only stored, and Dismiss in this stub never sends it, unlike Android,
            // which sends a copy of it to its target each time the dialog is dismissed.
            dismissMessage = msg;
        }

        public virtual void Show()
        {
            if (showing)
                return;
            if (buttonBar == null)
                buttonBar = StandIn.DialogButton.BuildBar(this);
            showing = true;
            cancelled = false;
            StandIn.Device.AddDialog(this);
        }

        public virtual void Dismiss()
        {
            if (!showing)
                return;
            showing = false;
            StandIn.Device.RemoveDialog(this);
            dismissListener?.Invoke();
        }

        public virtual void Cancel()
        {
            if (!cancelled)
            {
                cancelled = true;
                // In this stub the cancel listener, like the dismiss listener in Dismiss, runs
                // synchronously inside the call, unlike Android, which delivers both through
                // messages posted to the dialog's handler.
                cancelListener?.Invoke();
            }
            Dismiss();
        }

        /// <summary>A button pressed on the device: its listener, then the dialog closes.</summary>
        internal virtual void OnButton(int which)
        {
            buttons[which].Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }
    }

    public partial class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        public void SetMessage(string message)
        {
            this.message = message;
        }

        public virtual Button GetButton(int whichButton)
        {
            StandIn.DialogButton b;
            // A button that was never set gives null in this stub, unlike Android, which returns a
            // hidden Button for it once the dialog has been shown. Before Show both give null.
            return buttonBar != null && buttons.TryGetValue(whichButton, out b) ? b.View : null;
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly int theme;
            readonly StandIn.DialogSpec spec = new StandIn.DialogSpec();

            public Builder(Context context) : this(context, 0)
            {
            }

            public Builder(Context context, int themeResId)
            {
                this.context = context;
                theme = themeResId;
            }

            public virtual AlertDialog Create()
            {
                var d = new AlertDialog(context, theme);
                spec.ApplyTo(d);
                return d;
            }

            public virtual Builder SetCancelable(bool cancelable)
            {
                spec.Cancelable = cancelable;
                return this;
            }

            public virtual Builder SetIcon(int iconId)
            {
                spec.Icon = iconId;
                return this;
            }

            public virtual Builder SetTitle(int titleId)
            {
                spec.Title = context.GetString(titleId);
                return this;
            }

            public Builder SetTitle(string title)
            {
                spec.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                spec.Message = message;
                return this;
            }

            public virtual Builder SetView(View view)
            {
                spec.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Buttons[(int)DialogButtonType.Positive] = new StandIn.DialogButton(text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Buttons[(int)DialogButtonType.Negative] = new StandIn.DialogButton(text, handler);
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetNegativeButton(context.GetString(textId), handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Buttons[(int)DialogButtonType.Neutral] = new StandIn.DialogButton(text, handler);
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                spec.SetItems(items, StandIn.ChoiceMode.List, null, -1, handler, null);
                return this;
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                spec.SetItems(items, StandIn.ChoiceMode.Single, null, checkedItem, handler, null);
                return this;
            }

            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            {
                spec.SetItems(items, StandIn.ChoiceMode.Multiple, checkedItems, -1, null, handler);
                return this;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1,
    }

    public partial class ProgressDialog : AlertDialog
    {
        internal ProgressDialogStyle style;

        public ProgressDialog(Context context, int theme) : base(context, theme)
        {
        }

        public virtual void SetProgressStyle(ProgressDialogStyle style)
        {
            this.style = style;
        }

        public virtual bool Indeterminate { get; set; }

        public virtual int Max { get; set; }

        public virtual int Progress { get; set; }
    }

    /// <summary>The user sets the date on the device (Device.SetDate), OK hands it to the callback.</summary>
    public partial class DatePickerDialog : AlertDialog
    {
        internal int year, month, day;
        readonly EventHandler<DateSetEventArgs> callBack;

        public DatePickerDialog(Context context, int themeResId, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context, themeResId)
        {
            this.callBack = callBack;
            this.year = year;
            month = monthOfYear;
            day = dayOfMonth;
            buttons[(int)Content.DialogButtonType.Positive] = new StandIn.DialogButton("OK", null);
            buttons[(int)Content.DialogButtonType.Negative] = new StandIn.DialogButton("Cancel", null);
        }

        internal override void OnButton(int which)
        {
            if (which == (int)Content.DialogButtonType.Positive)
                callBack?.Invoke(this, new DateSetEventArgs(year, month, day));
            base.OnButton(which);
        }

        public partial class DateSetEventArgs : EventArgs
        {
            internal DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            }

            public DateTime Date { get; }
        }
    }

    /// <summary>The user sets the time on the device (Device.SetTime), OK hands it to the callback.</summary>
    public partial class TimePickerDialog : AlertDialog
    {
        internal int hour, minute;
        readonly EventHandler<TimeSetEventArgs> callBack;

        /// <summary>
        /// is24HourView is ignored in this stub, unlike Android, which shows either a 24-hour clock
        /// or an AM/PM clock according to it.
        /// </summary>
        public TimePickerDialog(Context context, int themeResId, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context, themeResId)
        {
            this.callBack = callBack;
            hour = hourOfDay;
            this.minute = minute;
            buttons[(int)Content.DialogButtonType.Positive] = new StandIn.DialogButton("OK", null);
            buttons[(int)Content.DialogButtonType.Negative] = new StandIn.DialogButton("Cancel", null);
        }

        internal override void OnButton(int which)
        {
            if (which == (int)Content.DialogButtonType.Positive)
                callBack?.Invoke(this, new TimeSetEventArgs(hour, minute));
            base.OnButton(which);
        }

        public partial class TimeSetEventArgs : EventArgs
        {
            internal TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }

    /// <summary>The platform fragment (android.app.Fragment), hosted by its activity's FragmentManager.</summary>
    public partial class Fragment : Java.Lang.Object, StandIn.IHostedFragment
    {
        Activity activity;

        public Fragment()
        {
        }

        public Activity Activity
        {
            get { return activity; }
        }

        public Context Context
        {
            get { return activity; }
        }

        public Content.Res.Resources Resources
        {
            // A detached fragment throws NullReferenceException here, unlike Android, where
            // getResources on a fragment not attached to an activity throws IllegalStateException.
            get { return activity.Resources; }
        }

        public bool RetainInstance { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public void StartActivity(Intent intent)
        {
            // As with Resources, a detached fragment fails here with NullReferenceException,
            // whereas Android throws IllegalStateException.
            activity.StartActivity(intent);
        }

        StandIn.FragmentRecord StandIn.IHostedFragment.Record { get; set; }

        void StandIn.IHostedFragment.Attach(Activity host)
        {
            activity = host;
        }

        void StandIn.IHostedFragment.Detach()
        {
            activity = null;
        }

        void StandIn.IHostedFragment.Create()
        {
            OnCreate(null);
        }

        View StandIn.IHostedFragment.CreateView(ViewGroup container)
        {
            return CreateViewHook(container);
        }

        internal virtual View CreateViewHook(ViewGroup container)
        {
            return OnCreateView(activity.LayoutInflater, container, null);
        }

        void StandIn.IHostedFragment.Start()
        {
            StartHook();
        }

        internal virtual void StartHook()
        {
        }

        void StandIn.IHostedFragment.Resume()
        {
            OnResume();
        }

        void StandIn.IHostedFragment.DestroyView()
        {
            OnDestroyView();
        }

        void StandIn.IHostedFragment.Destroy()
        {
            OnDestroy();
        }
    }

    public partial class DialogFragment : Fragment
    {
        internal readonly StandIn.DialogFragmentCore core;

        public DialogFragment()
        {
            core = new StandIn.DialogFragmentCore(this);
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            core.Dismiss();
        }

        public override void OnDestroyView()
        {
            core.DestroyDialog();
            base.OnDestroyView();
        }

        internal override View CreateViewHook(ViewGroup container)
        {
            core.Dialog = OnCreateDialog(null);
            core.Hook(() => OnCancel(core.Dialog));
            return base.CreateViewHook(container);
        }

        internal override void StartHook()
        {
            core.ShowDialog();
        }
    }

    public abstract partial class FragmentManager : Java.Lang.Object
    {
        public abstract FragmentTransaction BeginTransaction();
    }

    public abstract partial class FragmentTransaction : Java.Lang.Object
    {
        public abstract int Commit();

        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment);

        internal abstract FragmentTransaction Add(Fragment fragment, string tag);
    }
}
