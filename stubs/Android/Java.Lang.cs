// Stand-in for the Java runtime as Mono.Android binds it (java.lang, java.lang.reflect): Object, the
// exception chain, Thread, Runtime.Exec (the device's shell, see StandIn.Shell), Class and Method
// (reflection handed on to .NET reflection).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type. The handle is a number the stand-in hands out, so
    /// JNIEnv can find the object again.</summary>
    public partial class Object : IJavaObject, IDisposable
    {
        static long lastHandle;
        static readonly Dictionary<long, WeakReference> live = new Dictionary<long, WeakReference>();

        nint handle;

        public Object()
        {
            Register();
        }

        public Object(nint javaReference, JniHandleOwnership transfer)
        {
            Register();
        }

        void Register()
        {
            lock (live)
            {
                handle = (nint)(++lastHandle);
                live[lastHandle] = new WeakReference(this);
            }
        }

        public nint Handle
        {
            get { return handle; }
        }

        public Class Class
        {
            get { return new Class(GetType()); }
        }

        internal static Object FromHandle(nint h)
        {
            lock (live)
            {
                WeakReference r;
                return live.TryGetValue((long)h, out r) ? (Object)r.Target : null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (live)
                live.Remove((long)handle);
        }

        public static implicit operator Object(int value)
        {
            return new Boxed(value);
        }

        public static explicit operator int(Object value)
        {
            return (int)((Boxed)value).Value;
        }
    }

    /// <summary>A .NET value carried as a Java object (java.lang.Integer, java.lang.String ...).</summary>
    internal sealed class Boxed : Object, ICharSequence
    {
        internal readonly object Value;

        internal Boxed(object value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            var b = obj as Boxed;
            return b != null && Equals(b.Value, Value);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }
    }

    public partial interface ICharSequence : IJavaObject
    {
    }

    public partial interface IRunnable : IJavaObject
    {
        void Run();
    }

    public partial interface IIterable : IJavaObject
    {
        Java.Util.IIterator Iterator();
    }

    public partial class Throwable : System.Exception, IJavaObject, IDisposable
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        public nint Handle
        {
            get { return 0; }
        }

        public void Dispose()
        {
        }
    }

    public partial class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public partial class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public partial class InterruptedException : Exception
    {
        public InterruptedException(string message) : base(message)
        {
        }
    }

    public partial class Thread : Object
    {
        public partial interface IUncaughtExceptionHandler : IJavaObject
        {
            void UncaughtException(Thread t, Throwable e);
        }

        readonly System.Threading.Thread thread;

        internal Thread(System.Threading.Thread thread)
        {
            this.thread = thread;
        }

        public override string ToString()
        {
            // Gives only the name, whereas java.lang.Thread also lists the priority and the thread
            // group.
            return "Thread[" + thread.Name + "]";
        }

        /// <summary>Called by the device for an exception no one on the UI thread caught.</summary>
        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
    }

    public partial class JavaSystem : Object
    {
        public static long CurrentTimeMillis()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }

    public partial class Math : Object
    {
        public static int Max(int a, int b)
        {
            return System.Math.Max(a, b);
        }
    }

    /// <summary>The process's runtime: Exec runs a command line in the device's shell.</summary>
    public partial class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();

        Runtime()
        {
        }

        public static Runtime GetRuntime()
        {
            return runtime;
        }

        public Process Exec(string command)
        {
            // Splits on spaces and tabs only, whereas Java's Runtime.exec also splits on newlines,
            // carriage returns and form feeds.
            return Exec(command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public Process Exec(string[] progArray)
        {
            return StandIn.Shell.Start(progArray);
        }
    }

    public abstract partial class Process : Object
    {
        public abstract System.IO.Stream InputStream { get; }

        public abstract int WaitFor();

        public abstract void Destroy();
    }

    /// <summary>A Java class: its methods are the .NET type's methods and property getters, found by
    /// their Java names (getToken finds GetToken or the Token property).</summary>
    public partial class Class : Object
    {
        readonly Type type;

        internal Class(Type type)
        {
            this.type = type;
        }

        public Java.Lang.Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            int count = parameterTypes == null ? 0 : parameterTypes.Length;
            string dotnet = char.ToUpperInvariant(name[0]) + name.Substring(1);
            // Methods are matched by name and parameter count only and the parameter types are
            // ignored, so among overloads with equal counts the first one found wins, whereas Java
            // matches exact types.
            MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(x => x.Name == dotnet && x.GetParameters().Length == count);
            if (m == null && count == 0 && name.StartsWith("get") && name.Length > 3)
            {
                PropertyInfo p = type.GetProperty(name.Substring(3));
                if (p != null)
                    m = p.GetGetMethod();
            }
            if (m == null && count == 0 && name.StartsWith("is") && name.Length > 2)
            {
                PropertyInfo p = type.GetProperty(name.Substring(2)) ?? type.GetProperty("Is" + name.Substring(2));
                if (p != null)
                    m = p.GetGetMethod();
            }
            if (m == null)
                throw new NoSuchMethodException(type.FullName + "." + name);
            return new Java.Lang.Reflect.Method(m);
        }
    }

    internal partial class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    internal partial class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    internal partial class NullPointerException : RuntimeException
    {
        public NullPointerException(string message) : base(message)
        {
        }
    }

    internal partial class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message)
        {
        }
    }

    internal partial class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public partial class Method : Java.Lang.Object
    {
        readonly MethodInfo method;

        internal Method(MethodInfo method)
        {
            this.method = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            object[] a = (args ?? new Java.Lang.Object[0]).Select(x => x is Java.Lang.Boxed b ? b.Value : (object)x).ToArray();
            object r = method.Invoke(method.IsStatic ? null : obj, a);
            return r == null ? null : r as Java.Lang.Object ?? new Java.Lang.Boxed(r);
        }
    }
}
