// A plain stand-in for the Windows Phone platform's System.Windows (with the few types of
// System.Windows.Resources, .Markup, .Ink and System.ComponentModel that the app names): only the
// members that the app, its views and the rest of the stand-in use, with plain behaviour, so that
// the app runs headless here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback callback) { PropertyChangedCallback = callback; }
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        internal Type PropertyType;
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name and owner type are not kept, so nothing ties the property to its class.
            return new DependencyProperty { PropertyType = propertyType, Metadata = typeMetadata };
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the new value is carried, whereas the platform's args also give OldValue and
        /// Property.
        /// </summary>
        internal DependencyPropertyChangedEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; private set; }
    }

    /// <summary>Holds dependency property values; a change calls the property's changed callback.</summary>
    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        internal readonly Dictionary<string, object> AttachedValues = new Dictionary<string, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            _values[dp] = value;
            // The value is stored without a type check, unlike the platform, which rejects a value
            // of the wrong type; here a wrong type fails only later, when a typed getter casts it.
            if (!Equals(old, value) && dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(value));
        }

        internal T GetAttached<T>(string name)
        {
            object value;
            return AttachedValues.TryGetValue(name, out value) ? (T)value : default(T);
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { Wrap = 1 }
    public enum TextAlignment { Center }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { OK = 1, Cancel = 2 }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public struct Duration
    {
        readonly TimeSpan? _timeSpan;
        readonly bool _forever;
        public Duration(TimeSpan timeSpan) { _timeSpan = timeSpan; _forever = false; }
        Duration(bool forever) { _timeSpan = null; _forever = forever; }
        public static Duration Forever { get { return new Duration(true); } }
        public static Duration Automatic { get { return new Duration(false); } }
        public static bool operator ==(Duration a, Duration b) { return a._forever == b._forever && a._timeSpan == b._timeSpan; }
        public static bool operator !=(Duration a, Duration b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Duration && this == (Duration)obj; }
        public override int GetHashCode() { return _timeSpan.GetHashCode() ^ _forever.GetHashCode(); }
    }

    public class PropertyPath
    {
        public PropertyPath(object parameter) { Property = parameter as DependencyProperty; Path = parameter as string; }
        public PropertyPath(string path) { Path = path; }
        internal DependencyProperty Property { get; private set; }
        public string Path { get; private set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Style { }

    /// <summary>Keyed resources; as on the phone, the indexer reads this dictionary alone and gives null for a key it lacks.</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);

        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public Transform RenderTransform { get; set; }
        public Geometry Clip { get; set; }
        public bool IsHitTestVisible { get; set; } = true;

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event KeyEventHandler KeyDown;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal UIElement VisualParent;
        internal virtual IEnumerable<UIElement> VisualChildren { get { return Enumerable.Empty<UIElement>(); } }

        internal void RaiseTap(GestureEventArgs e) { Tap?.Invoke(this, e); }
        internal void RaiseDoubleTap(GestureEventArgs e) { DoubleTap?.Invoke(this, e); }
        internal void RaiseManipulationStarted(ManipulationStartedEventArgs e) { ManipulationStarted?.Invoke(this, e); }
        internal void RaiseManipulationDelta(ManipulationDeltaEventArgs e) { ManipulationDelta?.Invoke(this, e); }
        internal void RaiseManipulationCompleted(ManipulationCompletedEventArgs e) { ManipulationCompleted?.Invoke(this, e); }
        internal void RaiseKeyDown(KeyEventArgs e) { KeyDown?.Invoke(this, e); }
        internal void RaiseGotFocus() { GotFocus?.Invoke(this, new RoutedEventArgs()); }
        internal void RaiseLostFocus() { LostFocus?.Invoke(this, new RoutedEventArgs()); }

        /// <summary>
        /// Always reports success and captures nothing; there is no pointer input to route.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }

        /// <summary>No layout engine: every element sits at the origin of the others.</summary>
        public GeneralTransform TransformToVisual(UIElement visual) { return new TranslateTransform(); }

        internal IEnumerable<UIElement> SelfAndAncestors()
        {
            for (var e = this; e != null; e = e.VisualParent) yield return e;
        }

        internal void SetVisualParent(UIElement child)
        {
            if (child != null) child.VisualParent = this;
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double ActualWidth { get; private set; }
        public double ActualHeight { get; private set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public object Tag { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        internal Dictionary<string, object> NameScope;
        bool _isLoaded;

        /// <summary>Looks the name up among the names of the XAML root that holds this element.</summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var scope = (e as FrameworkElement)?.NameScope;
                if (scope != null)
                {
                    object found;
                    return scope.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        /// <summary>One layout pass: sizes from Width/Height or the parent, Loaded once, SizeChanged on a change, LayoutUpdated every time.</summary>
        internal static void Layout(UIElement element, double parentWidth, double parentHeight)
        {
            var fe = element as FrameworkElement;
            double width = parentWidth, height = parentHeight;
            if (fe != null)
            {
                // Margin, alignment and minimum or maximum sizes are ignored. For example, with a
                // parent of 480 by 800, a child with Width 100 and no Height gets 100 by 800, and
                // its own children are laid out in that size.
                width = double.IsNaN(fe.Width) ? parentWidth : fe.Width;
                height = double.IsNaN(fe.Height) ? parentHeight : fe.Height;
                var previous = new Size(fe.ActualWidth, fe.ActualHeight);
                fe.ActualWidth = width;
                fe.ActualHeight = height;
                // Loaded is raised at most once for each element, even if the element is taken out
                // of the tree and put back, whereas the platform raises it each time the element
                // joins a live tree.
                if (!fe._isLoaded)
                {
                    fe._isLoaded = true;
                    fe.Loaded?.Invoke(fe, new RoutedEventArgs());
                }
                if (previous.Width != width || previous.Height != height)
                    fe.SizeChanged?.Invoke(fe, new SizeChangedEventArgs());
            }
            foreach (var child in element.VisualChildren.ToList())
                Layout(child, width, height);
            if (fe != null)
                fe.LayoutUpdated?.Invoke(fe, EventArgs.Empty);
        }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
            var foreground = new SolidColorBrush(Colors.White);
            Resources["PhoneForegroundBrush"] = foreground;
            Resources["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            // The theme resources are fixed to one dark theme with one accent, whereas the phone
            // fills them from the user's theme settings.
            Resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1B, 0xA1, 0xE2));
            Resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1F, 0x1F, 0x1F));
            Resources["PhoneSubtleBrush"] = new SolidColorBrush(Color.FromArgb(0x99, 255, 255, 255));
            Resources["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            Resources["PhoneFontFamilySemiBold"] = new FontFamily("Segoe WP Semibold");
            Resources["PhoneFontSizeSmall"] = 18.667;
            Resources["PhoneFontSizeNormal"] = 20.0;
            Resources["PhoneFontSizeMedium"] = 22.667;
            Resources["PhoneFontSizeMediumLarge"] = 25.333;
            Resources["PhoneFontSizeLarge"] = 32.0;
            Resources["PhoneFontSizeExtraLarge"] = 42.667;
            Resources["PhoneLightThemeVisibility"] = Visibility.Collapsed;
            Resources["PhoneDarkThemeVisibility"] = Visibility.Visible;
            // These styles have no setters, so applying them changes nothing.
            foreach (var style in new[] { "PhoneTextNormalStyle", "PhoneTextTitle1Style", "PhoneTextTitle2Style", "PhoneTextSubtleStyle" })
                Resources[style] = new Style();
        }

        public ResourceDictionary Resources { get; set; }
        public List<object> ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Returns whether an UnhandledException handler handled it.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }

        /// <summary>Builds the XAML embedded under the URI's path onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            var marker = ";component/";
            path = path.Substring(path.IndexOf(marker, StringComparison.Ordinal) + marker.Length);
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                if (stream == null) throw new InvalidOperationException("No XAML resource " + resourceLocator);
                XamlLoader.Load(component, stream);
            }
        }

        /// <summary>Opens a file embedded in the app's assembly under the URI's path, or null.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var path = uriResource.OriginalString.TrimStart('/');
            var stream = Current.GetType().Assembly.GetManifestResourceStream(path);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }
    }

    public static class MessageBox
    {
        /// <summary>Takes the answer the device was told to give: a button index, or none (Back).</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var answer = WindowsPhone.Device.AnswerMessageBox(caption, messageBoxText);
            if (answer == 0) return MessageBoxResult.OK;
            return button == MessageBoxButton.OK && answer == null ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        /// <summary>
        /// The content type is dropped, and the platform's ContentType property does not exist in
        /// this stub.
        /// </summary>
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that an element's XAML content goes to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows.Ink
{
    /// <summary>Silverlight's ink namespace; the app imports it and uses none of it.</summary>
    public class Stroke { }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool { get { return false; } }
    }
}
