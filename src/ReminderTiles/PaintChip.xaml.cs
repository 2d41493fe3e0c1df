/*
 * A user control showing one colour swatch with a label, a selection indicator and a blank-state
 * label. Each dependency property's change callback updates the named XAML parts, and
 * SetPaintMixture copies a PaintMixture's blank flag and colour into those properties. Blank mode
 * forces the colour to white and shows BlankTextBlock, while any colour change hides that label
 * again, so the order of these steps matters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ReminderTiles
{
    [System.Diagnostics.DebuggerDisplay("{Text}")]
    public partial class PaintChip : UserControl
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(PaintChip),
                new PropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    ((PaintChip)d).OnColorChanged();
                })
            );

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(PaintChip),
                new PropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    ((PaintChip)d).OnTextChanged();
                })
            );

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(PaintChip),
                new PropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    ((PaintChip)d).OnIsSelectedChanged();
                })
            );

        public static readonly DependencyProperty IsBlankProperty =
            DependencyProperty.Register("IsBlank", typeof(bool), typeof(PaintChip),
                new PropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    ((PaintChip)d).OnIsBlankChanged();
                })
            );

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsBlank
        {
            get { return (bool)GetValue(IsBlankProperty); }
            set { SetValue(IsBlankProperty, value); }
        }

        public PaintChip()
        {
            InitializeComponent();
            // Change callbacks do not run for default values, so the selection indicator and blank
            // label are synced to the initial property values by hand.
            OnIsSelectedChanged();
            OnIsBlankChanged();
        }

        public void SetPaintMixture(PaintMixture paint)
        {
            // A blank paint leaves Color alone; when IsBlank turns true, OnIsBlankChanged has
            // already set the colour to white.
            IsBlank = paint.IsBlank;
            if (!paint.IsBlank)
                Color = paint.Color;
        }

        void OnColorChanged()
        {
            Color c = Color;
            TheBorder.Background = new SolidColorBrush(c);
            // The label and the selection indicator share one brush, white or black as
            // Util.NeedWhiteForeground decides for this background.
            LabelTextBlock.Foreground =
                SelectionIndicator.Fill =
                    Util.NeedWhiteForeground(c) ? Util.WhiteBrush : Util.BlackBrush;
            // Any colour change hides the blank label; OnIsBlankChanged shows it again after
            // making its own colour change.
            BlankTextBlock.Opacity = 0;
        }

        void OnTextChanged()
        {
            LabelTextBlock.Text = Text;
        }

        void OnIsSelectedChanged()
        {
            SelectionIndicator.Opacity = IsSelected ? 1 : 0;
        }

        void OnIsBlankChanged()
        {
            // Setting White may trigger OnColorChanged, which zeroes BlankTextBlock's opacity, so
            // the opacity line below must run after this assignment for the label to show.
            if (IsBlank)
                Color = Colors.White;
            BlankTextBlock.Opacity = IsBlank ? 1 : 0;
        }
    }
}
