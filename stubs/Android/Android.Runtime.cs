// Stand-in for Android.Runtime (the Xamarin.Android binding runtime): IJavaObject, handle
// ownership, the unhandled-exception event, resource id updates, CharSequence and JNIEnv calls.
using System;
using System.Linq;

namespace Android.Runtime
{
    public partial interface IJavaObject : IDisposable
    {
        nint Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public partial class GeneratedEnumAttribute : Attribute
    {
    }

    public partial class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static partial class AndroidEnvironment
    {
        /// <summary>Raised by the device for an exception thrown out of code run on the UI thread.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception e)
        {
            var handler = UnhandledExceptionRaiser;
            if (handler == null)
                return false;
            var args = new RaiseThrowableEventArgs(e);
            handler(null, args);
            return args.Handled;
        }
    }

    public static partial class ResourceIdManager
    {
        /// <summary>Brings the resource numbers of the registered assemblies' Resource classes into
        /// the device's resource table.</summary>
        public static void UpdateIdValues()
        {
            StandIn.ResourceTable.Refresh();
        }
    }

    public static partial class CharSequence
    {
        public static Java.Lang.ICharSequence[] ArrayFromStringArray(string[] val)
        {
            return val?.Select(s => (Java.Lang.ICharSequence)new Java.Lang.Boxed(s)).ToArray();
        }
    }

    /// <summary>JNI calls on the stand-in's objects: classes by their Java names, methods by name,
    /// handed on to reflection.</summary>
    public static partial class JNIEnv
    {
        static readonly System.Collections.Generic.List<Java.Lang.Object> refs = new System.Collections.Generic.List<Java.Lang.Object>();

        static nint Keep(Java.Lang.Object o)
        {
            lock (refs)
                refs.Add(o);
            return o.Handle;
        }

        public static nint FindClass(string classname)
        {
            string name = classname.Replace('/', '.');
            Type type = typeof(JNIEnv).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (type == null)
                throw new Java.Lang.Exception("java.lang.NoClassDefFoundError: " + classname);
            return Keep(new Java.Lang.Class(type));
        }

        public static nint GetMethodID(nint kls, string name, string signature)
        {
            return Keep(((Java.Lang.Class)Java.Lang.Object.FromHandle(kls)).GetMethod(name));
        }

        public static int CallIntMethod(nint jobject, nint jmethod)
        {
            var method = (Java.Lang.Reflect.Method)Java.Lang.Object.FromHandle(jmethod);
            return (int)((Java.Lang.Boxed)method.Invoke(Java.Lang.Object.FromHandle(jobject))).Value;
        }
    }
}
