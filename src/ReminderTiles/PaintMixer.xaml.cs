using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media;
namespace ReminderTiles
{
    /// <summary>
    /// This type emulates a color mixer. Namely, it consists of a bunch of
    /// paint tube sliders that allow users to select from the 8 system paint colors
    /// (Red, Lime, Blue, Cyan, Magenta, Yellow, Black, and White) and drag it up and
    /// down to specify how much paint to pour into the virtual mixer.
    /// </summary>
    public partial class PaintMixer : UserControl
    {
        /// <summary>
        /// When a paint tube is selected, we display a thumb that represents the tube's
        /// contents. This thumb can be dragged around within this container to change
        /// the paint tube's used percent.
        /// </summary>
        int _sliderPercent;

        /// <summary>
        /// Holds a reference to each of the PaintTube types.
        /// </summary>
        PaintTube[] _paintTubes;

        /// <summary>
        /// Holds a reference to the paint color of each of the PaintTube types.
        /// </summary>
        Color[] _paintTubeColors;

        /// <summary>
        /// Holds a reference to the currently selected paint tube.
        /// </summary>
        PaintTube _selectedPaintTube;

        /// <summary>
        /// This dictionary stores a reference for each PaintTube.PaintColor in this
        /// control to the path that emulates its paint stream. The Path is the child
        /// of the control that facilitates drawing the paint stream of each paint tube.
        /// </summary>
        Dictionary<Color, Path> _paintStreams;

        /// <summary>
        /// This storyboard animates the slider thumb and its depth transforms to
        /// the selected paint tube's used percent.
        /// </summary>
        Storyboard _moveSliderStoryboard;

        /// <summary>
        /// This storyboard hides a displayed paint stream after a paint tube color
        /// has been selected.
        /// </summary>
        Storyboard _hidePaintStreamStoryboard;

        /// <summary>
        /// Stores the color that the paint mixer should try to achieve through goal
        /// seeking.
        /// </summary>
        Color _targetColor;

        /// <summary>
        /// Holds the goal seek timer instance. While running, every tick of this timer
        /// will attempt to bring the mixture closer to the color that the user wants
        /// the mixer to become.
        /// </summary>
        DispatcherTimer _goalSeekTimer;

        /// <summary>
        /// Stores the color that is currently being previewed by the control's
        /// animated sample color.
        /// </summary>
        Color _paintColor;

        /// <summary>
        /// Raised when the PaintColor property has changed.
        /// </summary>
        public event EventHandler PaintColorChanged;

        /// <summary>
        /// Gets/sets the paint color being previewed by the control's animated
        /// sample color. Setting it replaces the mixture with one calculated
        /// from the specified color.
        /// </summary>
        public Color PaintColor
        {
            get
            {
                return _paintColor;
            }

            set
            {
                // The 100 is passed through as given. PaintColor is updated later, when the
                // PaintMixture setter calls UpdateSampleColor.
                PaintMixture = PaintMixture.CalculatePaintsFromColor(value, 100);
            }
        }

        static readonly Color LimeColor = Color.FromArgb(255, 0, 255, 0);
        static readonly Color YellowColor = Color.FromArgb(255, 255, 255, 0);

        /// <summary>
        /// Gets/sets the paint mixture in the mixer.
        /// </summary>
        public PaintMixture PaintMixture
        {
            get
            {
                return PaintMixture.FromPaints(_paintTubes.Select(tube => (byte)tube.UsedPercent).ToArray());
            }

            set
            {
                byte[] paints = value.Paints;
                for (int i = 0; i < PaintMixture.PaintCount; i++)
                {
                    // Each tube is capped at 100 percent. The mixture's first eight entries are
                    // read in the same order as _paintTubes, so that order has to match the one
                    // PaintMixture.FromPaints uses.
                    _paintTubes[i].UsedPercent = Math.Min((byte)100, paints[i]);
                }

                UpdateSampleColor();
                // Reselection is deferred, so the slider thumb moves to the selected tube's new
                // percent once the current call has finished. White is picked when no tube has
                // been selected yet.
                Util.RunAsync(delegate() { SelectPaintTube(_selectedPaintTube != null ? _selectedPaintTube : WhiteTube); });
            }
        }

        /// <summary>
        /// Clears the paint mixture.
        /// </summary>
        /// <param name="storyboard">The storyboard to use to animate the effect. Defaults to no animation.</param>
        public void ClearPaintMixture(Storyboard storyboard = null)
        {
            foreach (PaintTube paintTube in _paintTubes)
            {
                paintTube.UsedPercent = 0;
            }

            MoveSliderThumb(0, true);
            UpdateSliderThumbDepthTransforms(null, 0);
            // This writes the slider's percent, now 0, back to the selected tube, if one has been
            // selected yet.
            if (_selectedPaintTube != null)
            {
                _selectedPaintTube.UsedPercent = _sliderPercent;
            }

            // An empty mixture is reported as white, the same as in UpdateSampleColor.
            _paintColor = Colors.White;
            Extensions.Animate(storyboard, SampleColorEllipse, FrameworkElement.WidthProperty, 0);
            Extensions.Animate(storyboard, SampleColorEllipse, FrameworkElement.HeightProperty, 0);
            if (storyboard != null)
            {
                // When a storyboard is supplied, listeners are notified only after the shrink
                // animation completes. The caller is responsible for beginning it.
                storyboard.Completed += delegate
                {
                    if (PaintColorChanged != null)
                    {
                        PaintColorChanged(this, EventArgs.Empty);
                    }
                };
            }
            else if (PaintColorChanged != null)
            {
                PaintColorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets/sets the color that the paint mixer should try to achieve through goal
        /// seeking. Goal seeking relentlessly tries to achieve this color by iteratively
        /// adjusting the mixture to become closer and closer to this color, using the
        /// selected paint tube.
        /// </summary>
        public Color? TargetColor
        {
            get
            {
                // A null timer means goal seeking is off, so the stored _targetColor is hidden.
                if (_goalSeekTimer == null)
                {
                    return null;
                }

                return _targetColor;
            }

            set
            {
                // A timer replaced here, or dropped by assigning null, is stopped first, so only
                // one goal seek ticks.
                if (_goalSeekTimer != null)
                {
                    _goalSeekTimer.Stop();
                }

                if (value != null)
                {
                    _targetColor = value.Value;
                    // Each non-null assignment makes a new timer.
                    _goalSeekTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1) };
                    _goalSeekTimer.Tick += delegate { PerformGoalSeekStep(); };
                    StartGoalSeekIfEnabled();
                }
                else
                {
                    _goalSeekTimer = null;
                }
            }
        }

        /// <summary>
        /// Makes the timer, if it exists, start raising Tick events on a per-millisecond
        /// ratio.
        /// </summary>
        void StartGoalSeekIfEnabled()
        {
            if (_goalSeekTimer != null)
            {
                _goalSeekTimer.Start();
            }
        }

        /// <summary>
        /// Performs one step of adjusting the mixture to try to achieve the
        /// target color.
        /// </summary>
        void PerformGoalSeekStep()
        {
            if (_goalSeekTimer == null)
            {
                return;
            }

            // TargetColor is null only when _goalSeekTimer is null, and that case has already
            // returned above.
            if (TargetColor == null)
            {
                _goalSeekTimer.Stop();
                return;
            }

            var paintMixture = PaintMixture;
            // The tube's Tag is its index in _paintTubes, set in the constructor; before any tube
            // is selected no paint is kept fixed. The mixture is written back only when
            // GetCloserTo reports a change, which avoids needless sample updates and change events.
            if (paintMixture.GetCloserTo(TargetColor.Value, 100, _selectedPaintTube != null ? (int)_selectedPaintTube.Tag : -1))
            {
                PaintMixture = paintMixture;
            }
        }

        public PaintMixer()
        {
            InitializeComponent();

            // Store references of the PaintTube types.
            _paintTubes = new[] { RedTube, LimeTube, BlueTube, CyanTube, MagentaTube, YellowTube, BlackTube, WhiteTube };
            // The tube order here sets each tube's Tag and its position in PaintMixture.Paints, so
            // reordering this array changes the meaning of a stored mixture.
            _paintTubeColors = _paintTubes.Select(tube => tube.PaintColor).ToArray();

            // Store references to the paint streams of this control.
            _paintStreams = new Dictionary<Color, Path>();
            // The keys must equal each tube's PaintColor exactly, because ShowPaintStream looks
            // streams up by that color. Lime and yellow use the explicit values defined above.
            _paintStreams.Add(Colors.Black, BlackPaintStream);
            _paintStreams.Add(Colors.Red, RedPaintStream);
            _paintStreams.Add(LimeColor, LimePaintStream);
            _paintStreams.Add(Colors.Blue, BluePaintStream);
            _paintStreams.Add(Colors.White, WhitePaintStream);
            _paintStreams.Add(Colors.Magenta, MagentaPaintStream);
            _paintStreams.Add(YellowColor, YellowPaintStream);
            _paintStreams.Add(Colors.Cyan, CyanPaintStream);

            // Hide all paint streams by default
            foreach (var paintStream in _paintStreams.Values)
            {
                paintStream.Opacity = 0;
            }

            // Connect to each paint tube.
            int tag = 0;
            foreach (PaintTube paintTube in _paintTubes)
            {
                // The index is stored so goal seeking can tell the mixture which paint it may
                // adjust.
                paintTube.Tag = tag;
                paintTube.Touched += (sender, e) => SelectPaintTube((PaintTube)sender);
                paintTube.Drag += (sender, e) =>
                {
                    // A drag on a tube reports its new percent directly. The thumb is moved
                    // without animation so it follows the finger.
                    MoveSliderThumb(e.NewUsedPercent, false);
                    OnSliderPercentChanged();
                };
                tag++;
            }

            SliderThumb.ManipulationDelta += SliderThumb_ManipulationDelta;
        }

        /// <summary>
        /// Selects the specified paint bottle on the mixer.
        /// </summary>
        /// <param name="paintTube">The paint bottle to select.</param>
        void SelectPaintTube(PaintTube paintTube)
        {
            if (_selectedPaintTube != null)
            {
                _selectedPaintTube.IsSelected = false;
                _selectedPaintTube = null;
            }

            _selectedPaintTube = paintTube;
            _selectedPaintTube.IsSelected = true;
            SliderThumbBrush.Color = _selectedPaintTube.PaintColor;
            MoveSliderThumb(_selectedPaintTube.UsedPercent, true);
        }

        /// <summary>
        /// Handles the event generated when the slider's thumb is manipulated (as in clicked on
        /// and dragged up and down). In this event, we check to see if the thumb has moved more
        /// than a percent and, if so, update the PaintTube's percent to mirror the movement.
        /// </summary>
        private void SliderThumb_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // The thumb travels from 0 to the slider height minus the thumb height. The offset is
            // clamped to that range before it is turned into a percent.
            double maxThumbTransform = Slider.ActualHeight - SliderThumb.ActualHeight;
            double newThumbTransform = SliderThumbTransform.Y + e.DeltaManipulation.Translation.Y;
            newThumbTransform = Math.Max(0, Math.Min(maxThumbTransform, newThumbTransform));
            SliderThumbTransform.Y = newThumbTransform;

            int newSliderPercent = Util.FractionToPercent(newThumbTransform / maxThumbTransform);
            // Tube and sample updates run only when the whole percent actually changes, not on
            // every pixel of movement.
            if (_sliderPercent != newSliderPercent)
            {
                _sliderPercent = newSliderPercent;
                OnSliderPercentChanged();
            }
        }

        /// <summary>
        /// Handles the task of updating panel state as the slider's value changes.
        /// </summary>
        private void OnSliderPercentChanged()
        {
            // A null storyboard applies the depth offsets immediately, keeping them in step with a
            // thumb being dragged.
            UpdateSliderThumbDepthTransforms(null, 0);
            _selectedPaintTube.UsedPercent = _sliderPercent;
            ShowPaintStream(_selectedPaintTube.PaintColor);
            UpdateSampleColor();
        }

        /// <summary>
        /// Handles the task of moving the slider thumb to the specified percent, optionally with animation.
        /// </summary>
        /// <param name="newSliderPercent">The new percent to move the slider to.</param>
        /// <param name="animate">Whether or not to animate this effect.</param>
        private void MoveSliderThumb(int newSliderPercent, bool animate)
        {
            _sliderPercent = newSliderPercent;

            _moveSliderStoryboard = new Storyboard();
            _moveSliderStoryboard.Completed += delegate { _moveSliderStoryboard = null; };

            var maxThumbTransform = Slider.ActualHeight - SliderThumb.ActualHeight;

            // A duration of -1 means no animation. In that case the storyboard is not begun and
            // Extensions.Animate is relied on to apply the value at once.
            int duration = animate ? 200 : -1;
            Extensions.Animate(_moveSliderStoryboard, SliderThumbTransform, TranslateTransform.YProperty, Util.PercentToFraction(_sliderPercent) * maxThumbTransform, duration);
            UpdateSliderThumbDepthTransforms(_moveSliderStoryboard, duration);

            if (duration > 0)
            {
                _moveSliderStoryboard.Begin();
            }
        }

        /// <summary>
        /// Updates the thumb depth transforms.
        /// </summary>
        /// <param name="storyboard">The storyboard, if any, to animate upon.</param>
        /// <param name="milliseconds">How long to animate for.</param>
        private void UpdateSliderThumbDepthTransforms(Storyboard storyboard, int milliseconds)
        {
            double fraction = Util.PercentToFraction(_sliderPercent);
            // Each depth ellipse shifts by up to twice its bottom margin. At 50 percent the shift
            // equals one bottom margin.
            Extensions.Animate(storyboard, SliderThumbDepthTransform1, TranslateTransform.YProperty, fraction * SliderThumbDepthEllipse1.Margin.Bottom * 2, milliseconds);
            Extensions.Animate(storyboard, SliderThumbDepthTransform2, TranslateTransform.YProperty, fraction * SliderThumbDepthEllipse2.Margin.Bottom * 2, milliseconds);
        }

        /// <summary>
        /// Displays the specified paint color stream.
        /// </summary>
        /// <param name="color">The paint color stream to make visible.</param>
        private void ShowPaintStream(Color color)
        {
            var paintStream = _paintStreams[color];
            paintStream.Opacity = 1;
            // Stopping the previous hide animation means the last stream touched is the one that
            // fades. A stopped storyboard raises no Completed, so the other streams are hidden here.
            if (_hidePaintStreamStoryboard != null)
            {
                _hidePaintStreamStoryboard.Stop();
                foreach (var otherPaintStream in _paintStreams.Values.Where(stream => stream != paintStream))
                {
                    otherPaintStream.Opacity = 0;
                }
            }

            _hidePaintStreamStoryboard = new Storyboard();

            var opacityAnimation = new DoubleAnimationUsingKeyFrames();
            // The stream stays fully visible for 200 ms, then fades to zero by 400 ms.
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200)), Value = 1 });
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400)), Value = 0 });
            Storyboard.SetTarget(opacityAnimation, paintStream);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            _hidePaintStreamStoryboard.Children.Add(opacityAnimation);
            _hidePaintStreamStoryboard.Completed += delegate
            {
                // The opacity is set to 0 explicitly so the stream stays hidden after the
                // storyboard finishes.
                paintStream.Opacity = 0;
                _hidePaintStreamStoryboard = null;
            };

            _hidePaintStreamStoryboard.Begin();
        }

        /// <summary>
        /// Updates the sample color to match the current mixture. Also triggers a change notification
        /// if one exists.
        /// </summary>
        private void UpdateSampleColor()
        {
            var paintMixture = PaintMixture;
            double sampleColorRadius = SampleColorGrid.Width / 2;
            double guideCircleArea = Math.PI * sampleColorRadius * sampleColorRadius;
            // Volume is divided by 800, eight tubes at 100 percent each, so a full mixture fills
            // the whole guide circle. The radius is found from that area, so the sample's area,
            // not its width, grows in step with volume. For example, a volume of 200 gives a
            // quarter of the area and half the radius.
            double sampleCircleArea = guideCircleArea * paintMixture.Volume / 800;
            double newSampleColorRadius = Math.Sqrt(sampleCircleArea / Math.PI);
            SampleColorEllipse.Width = newSampleColorRadius * 2;
            SampleColorEllipse.Height = newSampleColorRadius * 2 * (SampleColorGrid.Height / SampleColorGrid.Width);
            // A zero volume has no mixed color, so the brush is left unchanged and white is
            // reported instead.
            if (newSampleColorRadius > 0)
            {
                SampleColorBrush.Color = paintMixture.Color;
                _paintColor = SampleColorBrush.Color;
            }
            else
            {
                _paintColor = Colors.White;
            }

            if (PaintColorChanged != null)
            {
                PaintColorChanged(this, EventArgs.Empty);
            }
        }
    }
}
