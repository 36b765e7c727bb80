// Stand-in for java.util and java.util.concurrent as Mono.Android binds them, and the Java.Interop
// namespace (imported by the app, no type of it used).
namespace Java.Util
{
    public partial interface IIterator : Android.Runtime.IJavaObject
    {
        bool HasNext { get; }

        Java.Lang.Object Next();
    }
}

namespace Java.Util.Concurrent
{
    public partial interface IExecutor : Android.Runtime.IJavaObject
    {
        void Execute(Java.Lang.IRunnable command);
    }

    public partial interface IFuture : Android.Runtime.IJavaObject
    {
        Java.Lang.Object Get();
    }
}

namespace Java.Interop
{
    /// <summary>Placeholder: the namespace is imported, none of its types is used.</summary>
    internal static class Placeholder
    {
    }
}
