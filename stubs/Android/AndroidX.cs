// Stand-in for AndroidX (core parts): Fragment, DialogFragment, FragmentActivity, FragmentManager and
// FragmentTransaction (transactions run on the device's UI thread), AppCompatActivity and the
// AppCompat AlertDialog.
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class Fragment : Java.Lang.Object, StandIn.IHostedFragment
    {
        FragmentActivity activity;

        public Fragment()
        {
        }

        protected Fragment(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentActivity Activity
        {
            get { return activity; }
        }

        public bool IsAdded
        {
            get { return activity != null && ((StandIn.IHostedFragment)this).Record != null; }
        }

        public Resources Resources
        {
            get
            {
                if (activity == null)
                    throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");
                return activity.Resources;
            }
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

        public virtual void StartActivity(Intent intent)
        {
            // An unattached fragment reaches a null activity here, whereas AndroidX throws
            // IllegalStateException saying the fragment is not attached.
            activity.StartActivity(intent);
        }

        StandIn.FragmentRecord StandIn.IHostedFragment.Record { get; set; }

        void StandIn.IHostedFragment.Attach(Android.App.Activity host)
        {
            activity = (FragmentActivity)host;
        }

        void StandIn.IHostedFragment.Detach()
        {
            activity = null;
        }

        void StandIn.IHostedFragment.Create()
        {
            // Saved state is always null, even where AndroidX would pass the restored bundle to
            // OnCreate and OnCreateView.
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

    /// <summary>A fragment showing a dialog: made by OnCreateDialog when added, shown when its activity
    /// is started; cancelling it calls OnCancel, dismissing it removes the fragment.</summary>
    public partial class DialogFragment : Fragment
    {
        internal readonly StandIn.DialogFragmentCore core;

        public DialogFragment()
        {
            core = new StandIn.DialogFragmentCore(this);
        }

        public DialogFragment(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            core = new StandIn.DialogFragmentCore(this);
        }

        public virtual Dialog Dialog
        {
            get { return core.Dialog; }
        }

        public virtual bool Cancelable
        {
            get { return core.Cancelable; }
            set { core.Cancelable = value; }
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void Dismiss()
        {
            core.Dismiss();
        }

        public virtual void DismissAllowingStateLoss()
        {
            // Takes the same path as Dismiss, while in AndroidX the two differ in whether removal
            // is allowed after the activity's state is saved.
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

    public partial class FragmentActivity : Activity
    {
        public virtual FragmentManager SupportFragmentManager
        {
            get { return fragments.SupportManager; }
        }
    }

    public abstract partial class FragmentManager : Java.Lang.Object
    {
        public abstract FragmentTransaction BeginTransaction();

        public abstract Fragment FindFragmentByTag(string tag);

        public abstract Fragment GetFragment(Bundle bundle, string key);

        public abstract void PutFragment(Bundle bundle, string key, Fragment fragment);
    }

    public abstract partial class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(Fragment fragment, string tag);

        public abstract int CommitAllowingStateLoss();
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity()
        {
        }
    }

    public partial class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context, int theme) : base(context, theme)
        {
        }
    }

    public partial class AlertDialog : AppCompatDialog
    {
        protected internal AlertDialog(Context context, int theme) : base(context, theme)
        {
        }

        public void SetMessage(string message)
        {
            this.message = message;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[whichButton] = new StandIn.DialogButton(text, handler);
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly StandIn.DialogSpec spec = new StandIn.DialogSpec();

            public Builder(Context context)
            {
                this.context = context;
            }

            public virtual AlertDialog Create()
            {
                var d = new AlertDialog(context, 0);
                spec.ApplyTo(d);
                return d;
            }

            public virtual Builder SetCancelable(bool cancelable)
            {
                spec.Cancelable = cancelable;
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

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Buttons[(int)DialogButtonType.Neutral] = new StandIn.DialogButton(text, handler);
                return this;
            }
        }
    }
}
