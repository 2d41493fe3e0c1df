/*
 * A user control paints one path from the Brush property, stroking it always and filling it only
 * while IsSelected is true; changing either value repaints it.
 */
namespace ReminderTiles {
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  public partial class LineSelector: UserControl {
    /// <summary>
    /// The change callback repaints on every Brush change, including the default set in the
    /// constructor.
    /// </summary>
    public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(LineSelector), new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      ((LineSelector)d).UpdateUI();
    }));

    public Brush Brush {
      get { return (Brush)GetValue(BrushProperty); }
      set { SetValue(BrushProperty, value); }
    }

    /// <summary>
    /// Writing this field directly skips the repaint.
    /// </summary>
    public bool _isSelected;

    public bool IsSelected {
      get { return _isSelected; }
      set {
        if (_isSelected != value) {
          _isSelected = value;
          UpdateUI();
        }
      }
    }

    public LineSelector() {
      InitializeComponent();
      Brush = (Brush)Application.Current.Resources["PhoneForegroundBrush"];
    }

    private void UpdateUI() {
      ControlPath.Stroke = Brush;
      ControlPath.Fill = IsSelected ? Brush: null;
    }
  }
}
