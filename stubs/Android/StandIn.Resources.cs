// Stand-in for Android's resource system (aapt's table and the layout inflater): resource numbers
// come from the Resource classes of the registered assemblies, resource files from the Resources/
// folder beside each (values/*.xml, layout/*.xml, drawable/, menu/, xml/, raw/); several libraries
// merge into one table, as aapt merges them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Android.Content;
using Android.Util;
using Android.Views;

namespace StandIn
{
    internal sealed class ResourceNotFoundException : Java.Lang.RuntimeException
    {
        internal ResourceNotFoundException(string message) : base(message)
        {
        }
    }

    internal sealed class InflateException : Java.Lang.RuntimeException
    {
        internal InflateException(string message) : base(message)
        {
        }
    }

    internal static class ResourceTable
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly object sync = new object();
        static readonly Dictionary<int, KeyValuePair<string, string>> names = new Dictionary<int, KeyValuePair<string, string>>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static readonly List<string> dirs = new List<string>();
        static bool refreshing;

        /// <summary>The framework's own resources the app names (android.R).</summary>
        static readonly Dictionary<string, int> framework = new Dictionary<string, int>
        {
            { "android:id/home", 16908332 },
            { "android:id/text1", 16908308 },
            { "android:layout/simple_spinner_item", 17367048 },
            { "android:layout/simple_spinner_dropdown_item", 17367049 },
            { "android:drawable/ic_menu_close_clear_cancel", 17301560 },
            { "android:drawable/ic_menu_compass", 17301570 },
            { "android:drawable/ic_menu_preferences", 17301577 },
        };

        static readonly Dictionary<string, string> frameworkLayouts = new Dictionary<string, string>
        {
            { "simple_spinner_item", "<TextView xmlns:android=\"" + AndroidNs + "\" android:id=\"@android:id/text1\" />" },
            { "simple_spinner_dropdown_item", "<TextView xmlns:android=\"" + AndroidNs + "\" android:id=\"@android:id/text1\" />" },
        };

        internal static void Refresh()
        {
            lock (sync)
            {
                if (refreshing)
                    return;
                refreshing = true;
                try
                {
                    names.Clear();
                    ids.Clear();
                    values.Clear();
                    dirs.Clear();
                    foreach (var kv in framework)
                    {
                        int slash = kv.Key.IndexOf('/');
                        Add(kv.Key.Substring(0, slash), kv.Key.Substring(slash + 1), kv.Value);
                    }
                    foreach (var assembly in Device.Assemblies)
                    {
                        foreach (var resource in TypesOf(assembly).Where(t => t.Name == "Resource" && !t.IsNested))
                            foreach (var nested in resource.GetNestedTypes())
                                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                                    Add(TypeName(nested.Name), field.Name, (int)field.GetValue(null));
                        string dir = Path.Combine(Device.DirOf(assembly), "Resources");
                        if (Directory.Exists(dir) && !dirs.Contains(dir))
                            dirs.Add(dir);
                    }
                    // Only values and the folder named values- plus the locale setting are read
                    // here; Android instead chooses among all qualified values folders (region,
                    // night mode, screen size and so on) by the device configuration.
                    string locale = Device.Setting("locale", "");
                    foreach (var dir in dirs)
                    {
                        LoadValues(Path.Combine(dir, "values"));
                        if (locale != "")
                            LoadValues(Path.Combine(dir, "values-" + locale));
                    }
                }
                finally
                {
                    refreshing = false;
                }
            }
        }

        internal static IEnumerable<Type> TypesOf(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        static void Add(string type, string name, int id)
        {
            if (!names.ContainsKey(id))
                names[id] = new KeyValuePair<string, string>(type, name);
            ids[type + "/" + name] = id;
        }

        static string TypeName(string nested)
        {
            switch (nested)
            {
                case "Attribute":
                    return "attr";
                case "Dimension":
                    return "dimen";
                case "Boolean":
                    return "bool";
                case "Animation":
                    return "anim";
                default:
                    return char.ToLowerInvariant(nested[0]) + nested.Substring(1);
            }
        }

        static void LoadValues(string dir)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    string name = e.GetAttribute("name");
                    switch (e.Name)
                    {
                        case "string":
                            // InnerXml keeps inline markup such as <b> as literal text, so
                            // GetString returns the tags, unlike Resources.getString on Android,
                            // which gives the text without the markup.
                            values["string/" + name] = Unescape(e.InnerXml);
                            break;
                        case "string-array":
                        case "integer-array":
                        case "array":
                            values["array/" + name] = e.ChildNodes.OfType<XmlElement>().Select(i => Unescape(i.InnerXml)).ToList();
                            break;
                        case "item":
                            values[e.GetAttribute("type") + "/" + name] = e.InnerText.Trim();
                            break;
                        // Elements such as plurals are stored as their trimmed inner text, with
                        // none of the per-quantity lookup Android gives plurals.
                        default:
                            values[e.Name + "/" + name] = e.InnerText.Trim();
                            break;
                    }
                }
            }
        }

        /// <summary>aapt's reading of a string: outer quotes keep the spaces, else runs of blanks
        /// become one; backslash escapes.</summary>
        static string Unescape(string raw)
        {
            string s = raw.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
            s = s.Trim();
            // Only quotes around the whole string keep its spaces here; aapt also honours quoted
            // runs inside a string.
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2);
            else
                s = string.Join(" ", s.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length)
                {
                    sb.Append(s[i]);
                    continue;
                }
                char c = s[++i];
                if (c == 'n')
                    sb.Append('\n');
                else if (c == 't')
                    sb.Append('\t');
                else if (c == 'u' && i + 4 < s.Length)
                {
                    sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber));
                    i += 4;
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        internal static int IdOf(string type, string name)
        {
            lock (sync)
            {
                int id;
                return ids.TryGetValue(type + "/" + name, out id) ? id : -1;
            }
        }

        /// <summary>Type and name of a resource number.</summary>
        internal static KeyValuePair<string, string> NameOf(int id)
        {
            lock (sync)
            {
                KeyValuePair<string, string> n;
                if (!names.TryGetValue(id, out n))
                    throw new ResourceNotFoundException("Resource ID #0x" + id.ToString("x"));
                return n;
            }
        }

        static object Value(string type, int id)
        {
            var n = NameOf(id);
            lock (sync)
            {
                object v;
                if (n.Key != type || !values.TryGetValue(type + "/" + n.Value, out v))
                    throw new ResourceNotFoundException(type + " resource ID #0x" + id.ToString("x") + " (" + n.Key + "/" + n.Value + ")");
                return v;
            }
        }

        internal static string GetString(int id)
        {
            return Resolve((string)Value("string", id));
        }

        internal static string[] GetArray(int id)
        {
            return ((List<string>)Value("array", id)).Select(Resolve).ToArray();
        }

        internal static int GetColor(int id)
        {
            string v = Resolve((string)Value("color", id));
            return Android.Graphics.Color.ParseColor(v).ToArgb();
        }

        /// <summary>A resource reference (@string/x, @color/y) read as its value; other text as is.</summary>
        internal static string Resolve(string text)
        {
            if (text == null || !text.StartsWith("@") || !text.Contains("/"))
                return text;
            string type = text.Substring(1, text.IndexOf('/') - 1).Replace("+", "");
            string name = text.Substring(text.IndexOf('/') + 1);
            lock (sync)
            {
                object v;
                if (!values.TryGetValue(type + "/" + name, out v))
                    throw new ResourceNotFoundException("No resource " + text);
                return Resolve((string)v);
            }
        }

        /// <summary>The file of a resource (layout/x.xml, drawable/y.png ...), in any configuration
        /// folder of that type; names compare as aapt's lower-cased file names.</summary>
        internal static string FindFile(string type, string name)
        {
            // The first matching file in folder order is returned; Android instead picks the best
            // match for density and configuration.
            lock (sync)
                foreach (var dir in dirs)
                    foreach (var sub in Directory.GetDirectories(dir).Where(d => Path.GetFileName(d) == type || Path.GetFileName(d).StartsWith(type + "-")))
                        foreach (var file in Directory.GetFiles(sub))
                            if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                                return file;
            return null;
        }

        /// <summary>The XML of a layout, menu or xml resource.</summary>
        internal static XmlElement LoadXml(int id, string type)
        {
            var n = NameOf(id);
            if (n.Key != type && n.Key != "android:" + type)
                throw new ResourceNotFoundException("Resource ID #0x" + id.ToString("x") + " is not a " + type);
            var doc = new XmlDocument();
            string builtIn;
            if (n.Key.StartsWith("android:") && frameworkLayouts.TryGetValue(n.Value, out builtIn))
                doc.LoadXml(builtIn);
            else
            {
                string file = FindFile(type, n.Value);
                if (file == null)
                    throw new ResourceNotFoundException("No file for " + type + "/" + n.Value);
                doc.Load(file);
            }
            return doc.DocumentElement;
        }
    }

    /// <summary>The attributes of one element of a layout.</summary>
    internal sealed class LayoutAttributes : Java.Lang.Object, IAttributeSet
    {
        internal LayoutAttributes(XmlElement element)
        {
            Element = element;
        }

        internal XmlElement Element { get; }

        /// <summary>An android: attribute, or null.</summary>
        internal string Get(string name)
        {
            XmlAttribute a = Element.GetAttributeNode(name, ResourceTable.AndroidNs);
            return a?.Value;
        }
    }

    internal sealed class LayoutInflaterImpl : LayoutInflater
    {
        internal LayoutInflaterImpl(Context context) : base(context)
        {
        }
    }

    /// <summary>Builds views from layout XML: element names are the widget classes (short names in
    /// Android.Widget/Android.Views, full names matched without regard to case, com. dropped).</summary>
    internal static class LayoutBuilder
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>
        /// Unlike LayoutInflater.inflate(resource, root), which adds the result to a non-null root
        /// and returns root, this returns the built view without adding it (except for merge); root
        /// only supplies the layout parameters.
        /// </summary>
        internal static View Inflate(Context context, int resource, ViewGroup root)
        {
            XmlElement e = ResourceTable.LoadXml(resource, "layout");
            if (e.Name == "merge")
            {
                if (root == null)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root");
                foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>())
                    root.AddView(Build(child, context, root));
                return root;
            }
            return Build(e, context, root);
        }

        static View Build(XmlElement e, Context context, ViewGroup parent)
        {
            if (e.Name == "include")
            {
                string layout = e.GetAttribute("layout");
                View included = Inflate(context, ResourceTable.IdOf("layout", layout.Substring(layout.IndexOf('/') + 1)), parent);
                // Only the include tag's android:id is applied; on Android, layout_width and
                // layout_height on the include also override the included root's layout parameters
                // when both are given.
                if (e.HasAttribute("id", ResourceTable.AndroidNs))
                    included.ApplyAttributes(new LayoutAttributes(e));
                return included;
            }
            var attrs = new LayoutAttributes(e);
            Type type = Resolve(e.Name);
            View view = Create(type, context, attrs);
            view.ApplyAttributes(attrs);
            ViewGroup.LayoutParams lp = parent != null ? parent.GenerateDefaultLayoutParams() : new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp.Width = Size(attrs.Get("layout_width"), lp.Width);
            lp.Height = Size(attrs.Get("layout_height"), lp.Height);
            if (lp is Android.Widget.LinearLayout.LayoutParams && attrs.Get("layout_weight") != null)
                ((Android.Widget.LinearLayout.LayoutParams)lp).Weight = float.Parse(attrs.Get("layout_weight"), CultureInfo.InvariantCulture);
            view.LayoutParameters = lp;
            var group = view as ViewGroup;
            if (group != null)
                foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>().Where(c => c.Name != "requestFocus" && c.Name != "tag"))
                    group.AddView(Build(child, context, group));
            return view;
        }

        static int Size(string value, int otherwise)
        {
            if (value == null)
                return otherwise;
            if (value == "match_parent" || value == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            if (value == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            // Only the leading number is kept, so 16dp and 16sp both give 16; Android converts
            // these units to pixels by screen density.
            string digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            return digits.Length > 0 ? (int)float.Parse(digits, CultureInfo.InvariantCulture) : otherwise;
        }

        static View Create(Type type, Context context, LayoutAttributes attrs)
        {
            var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (withAttrs != null)
                return (View)withAttrs.Invoke(new object[] { context, attrs });
            // The fallback to a (Context) constructor goes beyond Android's inflater, which
            // requires the (Context, IAttributeSet) constructor and fails without it.
            var plain = type.GetConstructor(new[] { typeof(Context) });
            if (plain != null)
                return (View)plain.Invoke(new object[] { context });
            throw new InflateException("Error inflating class " + type.FullName + ": no (Context) constructor");
        }

        internal static Type Resolve(string tag)
        {
            lock (types)
            {
                Type t;
                if (types.TryGetValue(tag, out t))
                    return t;
                Assembly own = typeof(LayoutBuilder).Assembly;
                if (!tag.Contains("."))
                    t = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => own.GetType(ns + tag)).FirstOrDefault(x => x != null);
                else
                {
                    // Full names match here regardless of case and without a leading com.; Android
                    // loads the class by its exact name.
                    string name = tag.StartsWith("com.") ? tag.Substring(4) : tag;
                    t = new[] { own }.Concat(Device.Assemblies)
                        .SelectMany(a => a.GetTypes())
                        .FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase));
                }
                if (t == null)
                    throw new InflateException("Error inflating class " + tag);
                types[tag] = t;
                return t;
            }
        }
    }
}
