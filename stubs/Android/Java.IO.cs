// Stand-in for java.io as Mono.Android binds it: File (a path on the device), the readers used on a
// process's output, IOException.
using System.IO;

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        readonly string path;

        public File(string pathname)
        {
            path = pathname;
        }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(path); }
        }

        public override string ToString()
        {
            return path;
        }
    }

    public abstract partial class Reader : Java.Lang.Object
    {
        public abstract void Close();
    }

    public partial class InputStreamReader : Reader
    {
        internal readonly StreamReader reader;

        public InputStreamReader(Stream @in)
        {
            reader = new StreamReader(@in);
        }

        public override void Close()
        {
            reader.Dispose();
        }
    }

    public partial class BufferedReader : Reader
    {
        readonly Reader @in;

        public BufferedReader(Reader @in)
        {
            this.@in = @in;
        }

        public virtual string ReadLine()
        {
            // This works only over an InputStreamReader, because any other Reader fails this cast,
            // unlike java.io, which buffers any Reader.
            return ((InputStreamReader)@in).reader.ReadLine();
        }

        public override void Close()
        {
            @in.Close();
        }
    }

    public partial class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
