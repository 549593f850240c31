// Stand-in for Silverlight's run-time XAML parser (Application.LoadComponent, ResourceDictionary.Source
// and the frame's page look-up). The markup is the embedded resource "component/<path>" that
// stubs/Xaml/Xaml.targets puts into the assembly. Supported, as the project's markup needs:
// elements by tag and xmlns, attribute values converted by type, property elements, content
// properties, attached properties (kept), x:Name (FindName), x:Key resources, event attributes wired
// to the root object's methods, {StaticResource}, {Binding} (with a Converter), {x:Null}.
// Attached property elements (Interaction.Triggers, GestureService.GestureListener) go to the owner's Set/Get methods.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception inner = null) : base(message, inner) { }
    }

    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// A presentation-xmlns element resolves only to a type in one of these CLR namespaces,
        /// whereas Silverlight also maps other namespaces, such as System.Windows.Media.Animation
        /// and System.Windows.Documents, to that xmlns.
        /// </summary>
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Media", "System.Windows.Media.Imaging",
            "System.Windows.Shapes", "System.Windows.Controls.Primitives", "System.Windows.Data", "Microsoft.Phone.Controls"
        };

        internal sealed class Context
        {
            public object Root;
            public Assembly Assembly;
            public XElement Element;
            public readonly Dictionary<string, object> Names = new Dictionary<string, object>();
            public readonly List<object> Scopes = new List<object>();
        }

        /// <summary>Creates the page that the URI's markup names in its x:Class (its constructor loads the markup).</summary>
        public static PhoneApplicationPage CreatePage(Uri uri)
        {
            Assembly assembly;
            var root = Markup(uri, out assembly).Root;
            var cls = (string)root.Attribute(X + "Class");
            if (cls == null) throw new XamlParseException("No x:Class in " + uri);
            return (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(cls, true));
        }

        public static void Load(object component, Uri uri)
        {
            var ctx = new Context { Root = component };
            var root = Markup(uri, out ctx.Assembly).Root;
            Fill(component, root, ctx);
            var fe = component as FrameworkElement;
            if (fe != null) fe.NameScope = ctx.Names;
        }

        private static XDocument Markup(Uri uri, out Assembly assembly)
        {
            var path = uri.OriginalString.Split('?', '#')[0].TrimStart('/');
            int c = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (c >= 0)
            {
                var name = path.Substring(0, c);
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                           ?? Assembly.Load(new AssemblyName(name));
                path = path.Substring(c + ";component/".Length);
            }
            else
            {
                assembly = Application.Current != null ? Application.Current.GetType().Assembly : Assembly.GetEntryAssembly();
            }
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(
                n => string.Equals(n.Replace('\\', '/'), "component/" + path, StringComparison.OrdinalIgnoreCase));
            if (resource == null) throw new XamlParseException("No markup " + path + " in " + assembly.GetName().Name);
            using (var stream = assembly.GetManifestResourceStream(resource))
                return XDocument.Load(stream);
        }

        private static object Build(XElement e, Context ctx)
        {
            var type = ResolveType(e.Name, ctx);
            if (type == typeof(string) || type.IsValueType) return Convert(e.Value.Trim(), type, ctx);
            var obj = Activator.CreateInstance(type);
            var template = obj as FrameworkTemplate;
            if (template != null)
            {
                template.Markup = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains('.'));
                template.Owner = ctx.Root;
                return obj;
            }
            Fill(obj, e, ctx);
            return obj;
        }

        internal static object BuildTemplate(FrameworkTemplate template)
        {
            var ctx = new Context { Root = template.Owner, Assembly = template.Owner.GetType().Assembly };
            var built = Build(template.Markup, ctx);
            var fe = built as FrameworkElement;
            if (fe != null) fe.NameScope = ctx.Names;
            return built;
        }

        private static void Fill(object obj, XElement e, Context ctx)
        {
            ctx.Scopes.Add(obj);
            ctx.Element = e;
            try
            {
                foreach (var a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration) continue;
                    if (a.Name.Namespace == X)
                    {
                        if (a.Name.LocalName == "Name") SetName(obj, a.Value, ctx);
                        continue;
                    }
                    // Here any prefixed attribute without a dot is dropped, whether or not
                    // mc:Ignorable names its namespace; Silverlight's parser skips only namespaces
                    // it is told to ignore.
                    if (a.Name.Namespace != XNamespace.None && !a.Name.LocalName.Contains('.')) continue; // designer attributes
                    if (a.Name.LocalName == "Name" && obj is FrameworkElement) ctx.Names[a.Value] = obj;
                    SetMember(obj, a.Name, a.Value, ctx);
                }
                foreach (var child in e.Elements())
                {
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot > 0) FillPropertyElement(obj, child, child.Name.LocalName.Substring(dot + 1), ctx);
                    else AddContent(obj, Build(child, ctx), child, ctx);
                }
                if (!e.HasElements && e.Value.Trim().Length > 0) AddContent(obj, e.Value.Trim(), e, ctx);
            }
            finally { ctx.Scopes.RemoveAt(ctx.Scopes.Count - 1); }
        }

        private static void SetName(object obj, string name, Context ctx)
        {
            ctx.Names[name] = obj;
            var fe = obj as FrameworkElement;
            if (fe != null) fe.Name = name;
        }

        private static void FillPropertyElement(object obj, XElement e, string name, Context ctx)
        {
            var prop = FindProperty(obj.GetType(), name);
            if (prop == null) { FillAttachedElement(obj, e, name, ctx); return; }
            var items = e.Elements().ToList();
            if (items.Count == 0) { prop.SetValue(obj, Convert(e.Value.Trim(), prop.PropertyType, ctx)); return; }
            if (items.Count == 1 && prop.CanWrite && prop.PropertyType.IsAssignableFrom(ResolveType(items[0].Name, ctx)))
            {
                prop.SetValue(obj, Build(items[0], ctx));
                return;
            }
            var current = prop.GetValue(obj);
            foreach (var item in items) AddItem(current, Build(item, ctx), item);
        }

        /// <summary>An attached property element (Interaction.Triggers, GestureService.GestureListener): its item is given to
        /// the owner's Set{Name}(element, item); else its items are added to the list Get{Name}(element) returns, or its
        /// one item's attributes fill the object Get{Name}(element) returns.</summary>
        private static void FillAttachedElement(object obj, XElement e, string name, Context ctx)
        {
            var owner = ResolveType(XName.Get(e.Name.LocalName.Substring(0, e.Name.LocalName.IndexOf('.')), e.Name.NamespaceName), ctx);
            var set = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            var get = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static);
            if (set == null && get == null) throw new XamlParseException(obj.GetType().Name + " has no property " + name);
            foreach (var item in e.Elements())
            {
                if (set != null) set.Invoke(null, new[] { obj, Build(item, ctx) });
                else if (get.Invoke(null, new[] { obj }) is IList list) AddItem(list, Build(item, ctx), item);
                else Fill(get.Invoke(null, new[] { obj }), item, ctx);
            }
        }

        private static void AddItem(object target, object item, XElement e)
        {
            var dict = target as ResourceDictionary;
            if (dict != null)
            {
                object key = (string)e.Attribute(X + "Key");
                if (key == null && item is Style) key = ((Style)item).TargetType;
                if (key == null) throw new XamlParseException("A resource needs x:Key: " + e.Name.LocalName);
                dict[key] = item;
                return;
            }
            var list = target as IList;
            if (list == null) throw new XamlParseException("Cannot add " + e.Name.LocalName + " to " + (target == null ? "null" : target.GetType().Name));
            list.Add(item);
        }

        private static void AddContent(object obj, object content, XElement e, Context ctx)
        {
            if (obj is ResourceDictionary || obj is IList) { AddItem(obj, content, e); return; }
            var attr = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attr == null) throw new XamlParseException(obj.GetType().Name + " takes no content");
            var prop = FindProperty(obj.GetType(), attr.Name);
            var current = prop.GetValue(obj);
            if (current is IList && !(content is IList)) AddItem(current, content, e);
            else prop.SetValue(obj, content is string ? Convert((string)content, prop.PropertyType, ctx) : content);
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name)
                       .OrderBy(p => Depth(p.DeclaringType)).LastOrDefault();
        }

        private static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        private static void SetMember(object obj, XName name, string value, Context ctx)
        {
            var local = name.LocalName;
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                // attached property: Owner.Property, kept on the element
                var owner = ResolveType(XName.Get(local.Substring(0, dot), name.NamespaceName.Length > 0 ? name.NamespaceName : Presentation), ctx);
                var dp = DependencyProperty.Find(owner, local.Substring(dot + 1));
                if (dp == null) throw new XamlParseException("No attached property " + local);
                ((DependencyObject)obj).SetValue(dp, Value(value, dp.PropertyType, ctx, obj));
                return;
            }
            var evt = obj.GetType().GetEvent(local);
            if (evt != null)
            {
                var method = ctx.Root.GetType().GetMethod(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (method == null) throw new XamlParseException(ctx.Root.GetType().Name + " has no handler " + value);
                evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, ctx.Root, method));
                return;
            }
            var prop = FindProperty(obj.GetType(), local);
            var target = obj as DependencyObject;
            if (prop == null)
            {
                var dp = target == null ? null : DependencyProperty.Find(obj.GetType(), local);
                if (dp == null) throw new XamlParseException(obj.GetType().Name + " has no property " + local);
                target.SetValue(dp, Value(value, dp.PropertyType, ctx, obj));
                return;
            }
            if (value.StartsWith("{Binding") && target != null)
            {
                BindingExpression.Attach(target, prop, ParseBinding(value, ctx));
                return;
            }
            prop.SetValue(obj, Value(value, prop.PropertyType, ctx, obj));
        }

        private static object Value(string value, Type type, Context ctx, object obj)
        {
            if (!value.StartsWith("{")) return Convert(value, type, ctx);
            if (value.StartsWith("{}")) return value.Substring(2);
            var ext = MarkupExtension(value);
            switch (ext.Item1)
            {
                case "x:Null": return null;
                case "StaticResource": return FindResource(ext.Item2[0].Value, ctx);
                // Only x:Null and StaticResource are taken here, and {Binding} is handled earlier
                // by SetMember only for CLR properties of a DependencyObject. Silverlight's parser
                // also understands TemplateBinding, which throws in this stub.
                default: throw new XamlParseException("Markup extension not supported here: " + value);
            }
        }

        private static object FindResource(string key, Context ctx)
        {
            for (int i = ctx.Scopes.Count - 1; i >= 0; i--)
            {
                var dict = ctx.Scopes[i] as ResourceDictionary;
                var fe = ctx.Scopes[i] as FrameworkElement;
                if (fe != null && fe.HasResources) dict = fe.Resources;
                if (dict != null && dict.Contains(key)) return dict[key];
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
            throw new XamlParseException("No resource " + key);
        }

        private static Binding ParseBinding(string value, Context ctx)
        {
            var binding = new Binding();
            foreach (var arg in MarkupExtension(value).Item2)
            {
                switch (arg.Key ?? "Path")
                {
                    case "Path": binding.Path = new PropertyPath(arg.Value); break;
                    case "Source": binding.Source = Value(arg.Value, typeof(object), ctx, null); break;
                    case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), arg.Value); break;
                    case "ElementName": binding.ElementName = arg.Value; break;
                    case "Converter": binding.Converter = (IValueConverter)Value(arg.Value, typeof(object), ctx, null); break;
                    // Only Path, Source, Mode, ElementName and Converter are read, with a
                    // positional argument taken as Path. Any other key throws here, including
                    // ConverterParameter or RelativeSource, which Silverlight's Binding accepts.
                    default: throw new XamlParseException("Binding " + arg.Key + " is not supported: " + value);
                }
            }
            return binding;
        }

        /// <summary>"{Name a, K=v, K2={Inner x}}" into its name and arguments (positional ones with a null key).</summary>
        private static Tuple<string, List<KeyValuePair<string, string>>> MarkupExtension(string s)
        {
            s = s.Trim().Substring(1, s.Trim().Length - 2).Trim();
            int sp = s.IndexOfAny(new[] { ' ', ',' });
            var name = sp < 0 ? s : s.Substring(0, sp);
            var args = new List<KeyValuePair<string, string>>();
            if (sp < 0) return Tuple.Create(name, args);
            int depth = 0, start = sp + 1;
            for (int i = start; i <= s.Length; i++)
            {
                if (i < s.Length && s[i] == '{') depth++;
                else if (i < s.Length && s[i] == '}') depth--;
                else if (i == s.Length || (s[i] == ',' && depth == 0))
                {
                    var part = s.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (part.Length == 0) continue;
                    int eq = part.IndexOf('=');
                    int brace = part.IndexOf('{');
                    if (eq > 0 && (brace < 0 || eq < brace)) args.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
                    else args.Add(new KeyValuePair<string, string>(null, part));
                }
            }
            return Tuple.Create(name, args);
        }

        internal static object Convert(string s, Type type, Context ctx = null)
        {
            var inner = Nullable.GetUnderlyingType(type);
            if (inner != null) type = inner;
            if (type == typeof(string) || type == typeof(object)) return s;
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness) || type == typeof(CornerRadius))
            {
                var n = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                // CornerRadius keeps only the first number, so "4,0,0,4" rounds all four corners
                // by 4 here, while Silverlight gives each corner its own value.
                if (type == typeof(CornerRadius)) return new CornerRadius(n[0]);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Color)) return Color.Parse(s);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush)) return new SolidColorBrush(Color.Parse(s));
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(Type)) return ResolveType(s.Contains(':') ? ctx.Element.GetNamespaceOfPrefix(s.Split(':')[0]) + s.Split(':')[1] : XName.Get(s, Presentation), ctx);
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            }
            var named = type.Assembly.GetType(type.FullName + "s"); // Colors, FontWeights: a value by its name
            var value = named == null ? null : named.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (value != null) return value.GetValue(null);
            return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        }

        private static Type ResolveType(XName name, Context ctx)
        {
            var ns = name.NamespaceName;
            IEnumerable<string> names;
            string assembly = null;
            if (ns == Presentation) names = PresentationNamespaces.Select(n => n + "." + name.LocalName);
            else if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring("clr-namespace:".Length).Split(';');
                names = new[] { parts[0] + "." + name.LocalName };
                if (parts.Length > 1) assembly = parts[1].Substring(parts[1].IndexOf('=') + 1);
            }
            else throw new XamlParseException("Unknown xmlns " + ns);
            foreach (var a in Assemblies(assembly, ctx))
                foreach (var full in names)
                {
                    var t = a.GetType(full);
                    if (t != null) return t;
                }
            throw new XamlParseException("Unknown element " + name.LocalName + " (" + ns + ")");
        }

        /// <summary>Where a type is looked for: the assembly the xmlns names, the markup's own, this one, the loaded
        /// ones, then those beside the program (a stand-in library may have another name than the real one).</summary>
        private static IEnumerable<Assembly> Assemblies(string named, Context ctx)
        {
            if (named != null)
            {
                Assembly a = null;
                try { a = Assembly.Load(new AssemblyName(named)); } catch (IOException) { }
                if (a != null) yield return a;
            }
            if (ctx != null && ctx.Assembly != null) yield return ctx.Assembly;
            yield return typeof(XamlLoader).Assembly;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) yield return a;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly a = null;
                try { a = Assembly.LoadFrom(file); } catch (BadImageFormatException) { }
                if (a != null) yield return a;
            }
        }
    }
}
