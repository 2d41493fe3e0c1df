/*
 * A painted tube control that shows how much of a paint color has been used. PaintColor drives the
 * gradient and nozzle brushes, and UsedPercent clips the tube body and shifts and reshapes the
 * crimped end. A drag across the tube does not change UsedPercent itself: it raises Drag with a
 * proposed value, and a handler has to set UsedPercent for the tube to move. PointsLeft mirrors
 * the tube and chooses which percent label is shown.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace ReminderTiles
{
  [DebuggerDisplay("{LabelText}")]
  public partial class PaintTube : UserControl
  {
    private static readonly Color CrimpedEndFlatPartColor = Color.FromArgb(255, 192, 192, 192);
    private static readonly Color CrimpedEndEdgeColor = Color.FromArgb(255, 128, 128, 128);
    /// <summary>
    /// Horizontal distance in tube units that matches a 0 to 100 percent range, used both to clip
    /// the tube and to turn a finger movement into a percent.
    /// </summary>
    private const double ClipRange = 80;

    private Color _paintColor;
    public Color PaintColor
    {
      get { return this._paintColor; }
      set
      {
        this._paintColor = value;

        var r = _paintColor.R;
        var g = _paintColor.G;
        var b = _paintColor.B;

        // The top stop lies halfway to white and the bottom stop halfway to grey 64, using integer
        // division; for r = 200 they get 227 and 132.
        TopGradientStop.Color = Util.Rgb((255 + r) / 2, (255 + g) / 2, (255 + b) / 2);
        MiddleGradientStop.Color = _paintColor;
        BottomGradientStop.Color = Util.Rgb((64 + r) / 2, (64 + g) / 2, (64 + b) / 2);
        NozzleEndBrush.Color = _paintColor;
      }
    }

    public string LabelText
    {
      get { return LabelTextBlock.Text; }
      set { LabelTextBlock.Text = value; }
    }

    public Brush LabelForeground
    {
      get { return LabelTextBlock.Foreground; }
      set { LabelTextBlock.Foreground = value; }
    }

    /// <summary>
    /// Whether the crimped end of the tube (showing the leftover paint) should be on the left.
    /// </summary>
    public bool PointsLeft
    {
      get { return FlipGridTransform.ScaleX < 0; }
      set
      {
        // The grid and the label always get the same sign, and SizeChanged sets their centers so
        // that the flip is about the middle.
        FlipGridTransform.ScaleX = LabelTransform.ScaleX = value ? -1 : 1;
        LeftPercentTextBlock.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        RightPercentTextBlock.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    /// <summary>
    /// Percent of maximum length used, 0..100.
    /// </summary>
    private int _usedPercent;
    public int UsedPercent
    {
      get { return _usedPercent; }
      set
      {
        _usedPercent = value;
        
        var clipFraction = Util.PercentToFraction(_usedPercent);
        // With a fraction of 0.5 this is 40, so the clip edge and the crimped end both move 40
        // units.
        var rightClip = ClipRange * clipFraction;

        var clip = TubeClip.Rect;
        clip.X = rightClip;
        TubeClip.Rect = clip;

        CrimpedEndTransform.TranslateX = rightClip;
        var scaleX = ClipRange / CrimpedEnd.Width;
        var frequency = scaleX * Math.PI;
        // The value is 0 when the fraction is 0 and whenever the clip has moved a whole multiple
        // of CrimpedEnd.Width, and it peaks halfway between those points.
        var lozengeLikeness = Math.Abs(Math.Sin(clipFraction * frequency));
        var mashTopness = (1 + clipFraction * 0.5);
        var mashingness = (1 - lozengeLikeness * 0.5);
        // The product ranges from 0.5 to 1.5; at fraction 0 it is exactly 1.
        CrimpedEndTransform.ScaleX = mashingness * mashTopness;
        CrimpedEndBrush.Color = Util.Interpolate(lozengeLikeness, PaintTube.CrimpedEndFlatPartColor, PaintTube.CrimpedEndEdgeColor);

        // Only the label on the side that is currently shown gets the new text.
        var percentTextBlock = PointsLeft ? LeftPercentTextBlock : RightPercentTextBlock;
        percentTextBlock.Text = string.Format("{0:n0}%", Math.Floor(100 * clipFraction));
      } // End of property setter
    } // End of property

    public bool IsSelected
    {
      get { return SelectionIndicator.Visibility == Visibility.Visible; }
      set { SelectionIndicator.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
    }

    public event EventHandler Touched;
    public event EventHandler<DragEventArgs> Drag;

    public PaintTube()
    {
      InitializeComponent();
      this.IsSelected = false;
      // This keeps the default state in line with PointsLeft being false.
      this.LeftPercentTextBlock.Visibility = Visibility.Collapsed;

      this.SizeChanged += (_, __) =>
      {
        this.FlipGridTransform.CenterX = this.ActualWidth / 2;
        this.LabelTransform.CenterX = this.TubeGrid.ActualWidth / 2;
      };
      this.LayoutRoot.ManipulationStarted += LayoutRoot_ManipulationStarted;
      this.LayoutRoot.ManipulationDelta += LayoutRoot_ManipulationDelta;
      this.LayoutRoot.ManipulationCompleted += LayoutRoot_ManipulationCompleted;
    } // End of constructor

    private Point _manipulationStartFinger;
    private int _manipulationStartUsedPercent;

    private void LayoutRoot_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
    {
      this._manipulationStartFinger = e.GetFingerLocation(TubeGrid);
      this._manipulationStartUsedPercent = _usedPercent;
      // Capturing the mouse keeps delta events coming when the finger leaves the control.
      LayoutRoot.CaptureMouse();

      if (Touched != null) Touched(this, EventArgs.Empty);
    } // End of method
    
    private void LayoutRoot_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
    {
      var position = e.GetFingerLocation(TubeGrid);
      // The offset is measured from where the drag started, not from the last event, so rounding
      // does not build up over many events.
      var delta = position.X - this._manipulationStartFinger.X;
      // Pixels become percent at 100 per ClipRange: starting at 20 and moving 40 gives 70, and the
      // result is clamped to 0 through 100.
      var newUsedPercent = (int)Math.Round(
        Math.Max(0, 
        Math.Min(100,
          this._manipulationStartUsedPercent + delta * 100 / PaintTube.ClipRange)));
      if (_usedPercent != newUsedPercent && Drag != null) {
        Drag(this, new DragEventArgs { NewUsedPercent = newUsedPercent });
      }
    } // End of method

    private void LayoutRoot_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
    {
      LayoutRoot.ReleaseMouseCapture();
    } // End of method

    public class DragEventArgs : EventArgs
    {
      public int NewUsedPercent;
    } // End of class
  } // End of class
} // End of namespace
