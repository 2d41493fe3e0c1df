// A plain stand-in for the Windows Phone platform's controls: properties keep their values, the
// element tree links parents and children, setting TextBox.Text raises TextChanged, RadioButtons of
// one group uncheck each other, and Focus moves the focused element.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Horizontal = 1 }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>Children of a panel: adding one makes the panel its parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement _owner;
        internal UIElementCollection(UIElement owner) { _owner = owner; }
        /// <summary>
        /// Only insertion sets the parent here: removing or replacing a child leaves its
        /// VisualParent, and adding an element that already has a parent does not throw as it does
        /// on the platform.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); item.VisualParent = _owner; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class Grid : Panel
    {
        public Collection<RowDefinition> RowDefinitions { get; } = new Collection<RowDefinition>();
        public Collection<ColumnDefinition> ColumnDefinitions { get; } = new Collection<ColumnDefinition>();
        public static void SetRow(FrameworkElement element, int value) { element.AttachedValues["Grid.Row"] = value; }
        public static void SetRowSpan(FrameworkElement element, int value) { element.AttachedValues["Grid.RowSpan"] = value; }
        public static void SetColumn(FrameworkElement element, int value) { element.AttachedValues["Grid.Column"] = value; }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.AttachedValues["Grid.ColumnSpan"] = value; }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length) { element.AttachedValues["Canvas.Left"] = length; }
        public static void SetTop(UIElement element, double length) { element.AttachedValues["Canvas.Top"] = length; }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement _child;
        public UIElement Child { get { return _child; } set { _child = value; SetVisualParent(value); } }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        internal override IEnumerable<UIElement> VisualChildren { get { return _child == null ? base.VisualChildren : new[] { _child }; } }
    }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Thickness Padding { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public bool IsEnabled { get; set; } = true;

        /// <summary>Moves the focus here: LostFocus on the element that had it, then GotFocus here.</summary>
        public bool Focus()
        {
            var previous = FocusManager.Focused as UIElement;
            if (previous == this) return true;
            FocusManager.Focused = this;
            if (previous != null) previous.RaiseLostFocus();
            RaiseGotFocus();
            // Returns true even for a disabled, hidden or detached control, where the platform's
            // Focus returns false.
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object _content;
        public object Content { get { return _content; } set { _content = value; SetVisualParent(value as UIElement); } }
        internal override IEnumerable<UIElement> VisualChildren { get { return _content is UIElement ? new[] { (UIElement)_content } : base.VisualChildren; } }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        UIElement _content;
        public UIElement Content { get { return _content; } set { _content = value; SetVisualParent(value); } }
        internal override IEnumerable<UIElement> VisualChildren { get { return _content == null ? base.VisualChildren : new[] { _content }; } }
    }

    public class ScrollViewer : ContentControl { }

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal virtual void OnClick() { RaiseClick(); }
        internal void RaiseClick() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class Button : ButtonBase { }

    /// <summary>
    /// A click on a plain ToggleButton here only raises Click and leaves IsChecked as it was,
    /// whereas the platform toggles it.
    /// </summary>
    public class ToggleButton : ButtonBase
    {
        bool? _isChecked = false;
        public bool? IsChecked { get { return _isChecked; } set { _isChecked = value; OnIsCheckedChanged(); } }
        internal virtual void OnIsCheckedChanged() { }
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>Checking one unchecks the others of its group in the same tree.</summary>
        internal override void OnIsCheckedChanged()
        {
            if (IsChecked != true) return;
            var root = SelfAndAncestors().Last();
            // Buttons with no GroupName all form one group across the whole tree here, whereas the
            // platform groups ungrouped radio buttons by their parent.
            foreach (var other in Descendants(root).OfType<RadioButton>())
                if (other != this && other.GroupName == GroupName && other.IsChecked == true)
                    other.IsChecked = false;
        }

        internal override void OnClick() { IsChecked = true; RaiseClick(); }

        static IEnumerable<UIElement> Descendants(UIElement element)
        {
            return new[] { element }.Concat(element.VisualChildren.SelectMany(Descendants));
        }
    }

    [ContentProperty("Inlines")]
    public class TextBlock : FrameworkElement
    {
        string _text = string.Empty;
        public Collection<Inline> Inlines { get; } = new Collection<Inline>();
        public string Text
        {
            get { return Inlines.Count > 0 ? string.Concat(Inlines.OfType<Run>().Select(r => r.Text)) : _text; }
            set { Inlines.Clear(); _text = value ?? string.Empty; }
        }
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class TextBox : Control
    {
        string _text = string.Empty;
        public event TextChangedEventHandler TextChanged;

        /// <summary>A new text puts the caret at the start and raises TextChanged.</summary>
        public string Text
        {
            get { return _text; }
            set
            {
                value = value ?? string.Empty;
                if (value == _text) return;
                SelectionStart = SelectionLength = 0;
                SetTextAndRaise(value);
            }
        }

        internal void SetTextAndRaise(string text)
        {
            _text = text;
            TextChanged?.Invoke(this, new TextChangedEventArgs());
        }

        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        /// <summary>
        /// No range check: a negative start or length is stored as given, where the platform's
        /// Select throws.
        /// </summary>
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        public InputScope InputScope { get; set; }
        public Brush CaretBrush { get; set; }
        public Brush SelectionBackground { get; set; }
        public Brush SelectionForeground { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class ItemCollection : Collection<object> { }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemCollection Items { get; } = new ItemCollection();
    }
}

namespace System.Windows.Documents
{
    public abstract class Inline : DependencyObject { }

    [ContentProperty("Text")]
    public class Run : Inline
    {
        public string Text { get; set; } = string.Empty;
    }
}
