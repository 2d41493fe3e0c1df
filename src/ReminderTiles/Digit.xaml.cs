/*
 * A user control that shows one digit by setting the opacity of seven segment shapes, A through G.
 * Changes to the Brush and Value dependency properties trigger callbacks that repaint the
 * segments. The Loaded handler renders the current Value once, so the display matches even if the
 * value-changed callback never fired.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ReminderTiles {
  /// <summary>
  /// Represents a Digit UI element (a 7-segment display).
  /// </summary>
  public partial class Digit : UserControl {
    private const double MinSegmentOpacity = 0;

    /// <summary>
    /// Identifies the Brush dependency property.
    /// </summary>
    public static readonly DependencyProperty BrushProperty =
        DependencyProperty.Register(
            "Brush",
            typeof(Brush),
            typeof(Digit),
            new PropertyMetadata(
                (d, e) => ((Digit) d).OnBrushChanged()));

    /// <summary>
    /// Identifies the Value dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            "Value",
            typeof(int),
            typeof(Digit),
            new PropertyMetadata(
                (d, e) => ((Digit) d).OnValueChanged()));

    public Digit() {
      InitializeComponent();
      // This hides the middle bar from construction until Loaded applies the real Value.
      SegmentG.Opacity = MinSegmentOpacity;
      // The property callback runs only when Value changes, so a Value left at its initial setting
      // is drawn here.
      Loaded += (sender, e) => OnValueChanged();
    }

    public Brush Brush {
      get { return (Brush) GetValue(BrushProperty); }
      set { SetValue(BrushProperty, value); }
    }

    /// <summary>
    /// All seven segments get the same brush instance, so the digit is always drawn in a single
    /// color.
    /// </summary>
    private void OnBrushChanged() {
      var brush = Brush;
      SegmentA.Fill = brush;
      SegmentB.Fill = brush;
      SegmentC.Fill = brush;
      SegmentD.Fill = brush;
      SegmentE.Fill = brush;
      SegmentF.Fill = brush;
      SegmentG.Fill = brush;
    }

    public int Value {
      get { return (int) GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    /// <summary>
    /// This maps the blank marker -1, or any other negative Value, to 0 for callers that need a
    /// number.
    /// </summary>
    public int ValueOrZero {
      get {
        var value = Value;
        return value < 0 ? 0 : value;
      }
    }

    private void OnValueChanged() {
      // A value outside -1 to 9 returns early and leaves the previous segments visible. The
      // arguments are ordered A to G, so 1 lights only B and C, and 7 lights A, B and C.
      switch (Value) {
        default:
          return;
        case -1:
          SetSegments(
              0,
              0,
              0,
              0,
              0,
              0,
              0);
          break;
        case 0:
          SetSegments(
              1,
              1,
              1,
              1,
              1,
              1,
              0);
          break;
        case 1:
          SetSegments(
              0,
              1,
              1,
              0,
              0,
              0,
              0);
          break;
        case 2:
          SetSegments(
              1,
              1,
              0,
              1,
              1,
              0,
              1);
          break;
        case 3:
          SetSegments(
              1,
              1,
              1,
              1,
              0,
              0,
              1);
          break;
        case 4:
          SetSegments(
              0,
              1,
              1,
              0,
              0,
              1,
              1);
          break;
        case 5:
          SetSegments(
              1,
              0,
              1,
              1,
              0,
              1,
              1);
          break;
        case 6:
          SetSegments(
              1,
              0,
              1,
              1,
              1,
              1,
              1);
          break;
        case 7:
          SetSegments(
              1,
              1,
              1,
              0,
              0,
              0,
              0);
          break;
        case 8:
          SetSegments(
              1,
              1,
              1,
              1,
              1,
              1,
              1);
          break;
        case 9:
          SetSegments(
              1,
              1,
              1,
              1,
              0,
              1,
              1);
          break;
      }
    }

    /// <summary>
    /// This needs at least seven values, or indexing throws. Math.Max raises anything below
    /// MinSegmentOpacity up to it, and with a minimum of 0 the values 0 and 1 pass through
    /// unchanged.
    /// </summary>
    private void SetSegments(params double[] segments) {
      SegmentA.Opacity = Math.Max(MinSegmentOpacity, segments[0]);
      SegmentB.Opacity = Math.Max(MinSegmentOpacity, segments[1]);
      SegmentC.Opacity = Math.Max(MinSegmentOpacity, segments[2]);
      SegmentD.Opacity = Math.Max(MinSegmentOpacity, segments[3]);
      SegmentE.Opacity = Math.Max(MinSegmentOpacity, segments[4]);
      SegmentF.Opacity = Math.Max(MinSegmentOpacity, segments[5]);
      SegmentG.Opacity = Math.Max(MinSegmentOpacity, segments[6]);
    }
  }
}
