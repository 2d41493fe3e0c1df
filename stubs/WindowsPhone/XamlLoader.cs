// A stand-in for the Windows Phone platform's XAML loader: builds a view's element tree onto its
// component, with property and attached-property attributes, property elements, content, x:Name,
// x:Key resources, {StaticResource} and event attributes bound to the root object's methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlLoader
    {
        /// <summary>
        /// Six-digit colours like #RRGGBB get alpha 0 in this stub, because the top byte is read as
        /// alpha; the platform makes them opaque.
        /// </summary>
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Documents", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes",
            "Microsoft.Phone.Controls", "Microsoft.Phone.Shell",
        };
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        readonly object _root;
        readonly Assembly _appAssembly;
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        readonly List<object> _building = new List<object>();

        XamlLoader(object root)
        {
            _root = root;
            _appAssembly = root.GetType().Assembly;
        }

        public static void Load(object component, Stream xaml)
        {
            var loader = new XamlLoader(component);
            var element = component as FrameworkElement;
            if (element != null) element.NameScope = loader._names;
            loader.Fill(component, XDocument.Load(xaml).Root);
        }

        Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            IEnumerable<string> namespaces;
            if (ns == Presentation) namespaces = DefaultNamespaces;
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal)) namespaces = new[] { ns.Substring(14).Split(';')[0] };
            else throw new InvalidOperationException("Unknown XAML namespace " + ns);
            foreach (var n in namespaces)
                foreach (var assembly in new[] { typeof(XamlLoader).Assembly, _appAssembly })
                {
                    var type = assembly.GetType(n + "." + name.LocalName);
                    if (type != null) return type;
                }
            throw new InvalidOperationException("Unknown XAML type " + name);
        }

        object Create(XElement element)
        {
            var instance = Activator.CreateInstance(ResolveType(element.Name));
            var timeline = instance as Timeline;
            if (timeline != null) timeline.NameScopeOwner = _root as FrameworkElement;
            Fill(instance, element);
            return instance;
        }

        void Fill(object target, XElement element)
        {
            _building.Add(target);
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                var name = attribute.Name;
                if (attribute.IsNamespaceDeclaration || (name.NamespaceName != "" && name.NamespaceName != XamlNs && name.NamespaceName != Presentation))
                {
                    if (name.LocalName.Contains('.') && !attribute.IsNamespaceDeclaration) SetAttached(target, name, attribute.Value);
                    continue;
                }
                if (name.NamespaceName == XamlNs)
                {
                    if (name.LocalName == "Name") _names[attribute.Value] = target;
                    continue;
                }
                if (name.LocalName.Contains('.')) { SetAttached(target, XName.Get(name.LocalName, element.GetDefaultNamespace().NamespaceName), attribute.Value); continue; }
                var ev = type.GetEvent(name.LocalName);
                if (ev != null)
                {
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, _root, attribute.Value));
                    continue;
                }
                var property = GetProperty(type, name.LocalName);
                property.SetValue(target, Value(attribute.Value, property.PropertyType));
            }

            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0) { SetContent(target, Create(child)); continue; }
                var property = GetProperty(type, child.Name.LocalName.Substring(dot + 1));
                foreach (var item in child.Elements())
                {
                    var value = Create(item);
                    if (property.CanWrite && property.PropertyType.IsInstanceOfType(value))
                        property.SetValue(target, value);
                    else
                        AddTo(property.GetValue(target), value, item);
                }
            }
            _building.RemoveAt(_building.Count - 1);
        }

        static PropertyInfo GetProperty(Type type, string name)
        {
            var property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name)
                .OrderBy(p => p.DeclaringType == type ? 0 : 1).FirstOrDefault();
            if (property == null) throw new InvalidOperationException(type.Name + " has no property " + name);
            return property;
        }

        void SetContent(object target, object value)
        {
            var attribute = (ContentPropertyAttribute)target.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault();
            if (attribute == null) throw new InvalidOperationException(target.GetType().Name + " takes no content");
            var property = GetProperty(target.GetType(), attribute.Name);
            if (property.CanWrite && (property.PropertyType.IsInstanceOfType(value)))
                property.SetValue(target, value);
            else
                AddTo(property.GetValue(target), value, null);
        }

        static void AddTo(object collection, object value, XElement item)
        {
            var dictionary = collection as ResourceDictionary;
            if (dictionary != null)
            {
                var key = (string)item.Attribute(XName.Get("Key", XamlNs)) ?? (string)item.Attribute(XName.Get("Name", XamlNs));
                dictionary[key] = value;
                return;
            }
            ((IList)collection).Add(value);
        }

        void SetAttached(object target, XName name, string text)
        {
            var dot = name.LocalName.IndexOf('.');
            var owner = ResolveType(XName.Get(name.LocalName.Substring(0, dot), name.NamespaceName));
            var setter = owner.GetMethod("Set" + name.LocalName.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
            if (setter == null) throw new InvalidOperationException("Unknown attached property " + name.LocalName);
            setter.Invoke(null, new[] { target, Value(text, setter.GetParameters()[1].ParameterType) });
        }

        object Value(string text, Type type)
        {
            if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                var key = text.Substring(16).TrimEnd('}').Trim();
                foreach (var element in Enumerable.Reverse(_building).OfType<FrameworkElement>())
                {
                    object value;
                    if (element.Resources.TryGetValue(key, out value)) return value;
                }
                var resource = Application.Current.Resources[key];
                if (resource == null) throw new InvalidOperationException("No resource " + key);
                return resource;
            }
            return Convert(text, type);
        }

        static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Invariant)).ToArray();
        }

        internal static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type == typeof(double)) return double.Parse(text, Invariant);
            if (type == typeof(int)) return int.Parse(text, Invariant);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Color)) return ParseColor(text);
            if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(text));
            if (type == typeof(Thickness))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Point)) { var n = Numbers(text); return new Point(n[0], n[1]); }
            if (type == typeof(Rect)) { var n = Numbers(text); return new Rect(n[0], n[1], n[2], n[3]); }
            // Only "Auto", a bare "*" and plain numbers are read in this stub, so a weighted star
            // such as "2*" throws; the platform accepts weighted stars.
            if (type == typeof(GridLength))
            {
                if (text == "Auto") return GridLength.Auto;
                if (text == "*") return new GridLength(1, GridUnitType.Star);
                return new GridLength(double.Parse(text, Invariant));
            }
            if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(text, Invariant));
            // This stub accepts only Forever; the platform also parses counts such as "3x" and
            // durations.
            if (type == typeof(RepeatBehavior))
            {
                if (text == "Forever") return RepeatBehavior.Forever;
                throw new InvalidOperationException("Only a Forever RepeatBehavior is supported");
            }
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(PropertyPath)) return new PropertyPath(text);
            // Path data gives an empty PathGeometry in this stub, whatever the text says; the
            // platform parses the path markup into figures.
            if (type == typeof(Geometry)) return new PathGeometry();
            throw new InvalidOperationException("Cannot convert \"" + text + "\" to " + type.Name);
        }

        static Color ParseColor(string text)
        {
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                var hex = text.Substring(1);
                var argb = uint.Parse(hex, NumberStyles.HexNumber, Invariant);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null) throw new InvalidOperationException("Unknown colour " + text);
            return (Color)named.GetValue(null);
        }
    }
}
