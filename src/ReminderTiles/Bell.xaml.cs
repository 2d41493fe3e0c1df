/*
 * A user control whose colours, size and ringing animation are driven by dependency properties.
 * Each property is registered through RegisterProperty with a callback that pushes the new value
 * onto named XAML parts: BellPath, ClapperPath, LayoutRoot, the scale transform or the three
 * storyboards. IsRinging is a plain property instead. Turning it on plays a start animation that
 * chains into the ring animation when it completes, and turning it off pauses both and plays the
 * stop animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ReminderTiles
{
    public partial class Bell : UserControl
    {
        /// <summary>
        /// Change callbacks run only when a value changes, so until Scale is first set the control
        /// keeps its XAML size.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            RegisterProperty<double>("Scale",
            (Bell me, double value) =>
            {
                me.OnScaleChanged(value);
            });

        public static readonly DependencyProperty BellFillProperty =
            RegisterProperty<Brush>("BellFill",
            (Bell me, Brush value) =>
            {
                me.BellPath.Fill = value;
            });

        public static readonly DependencyProperty BellStrokeProperty =
            RegisterProperty<Brush>("BellStroke",
            (Bell me, Brush value) =>
            {
                me.BellPath.Stroke = value;
            });

        public static readonly DependencyProperty ClapperBrushProperty =
            RegisterProperty<Brush>("ClapperBrush",
            (Bell me, Brush value) =>
            {
                me.ClapperPath.Stroke = me.ClapperPath.Fill = value;
            });

        public static readonly DependencyProperty RingSpeedRatioProperty =
            RegisterProperty<double>("RingSpeedRatio",
            (Bell me, double value) =>
            {
                // One ratio goes to all three storyboards, keeping start, loop and stop at a
                // matching pace.
                me.StartRingStoryboard.SpeedRatio =
                    me.RingStoryboard.SpeedRatio =
                    me.StopRingStoryboard.SpeedRatio =
                        value;
            });

        bool _isRinging;
        /// <summary>
        /// LayoutRoot's width and height as set up by InitializeComponent, captured once so Scale
        /// multiplies the original size instead of the current one.
        /// </summary>
        Size _originalSize;

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public Brush BellFill
        {
            get { return (Brush)GetValue(BellFillProperty); }
            set { SetValue(BellFillProperty, value); }
        }

        public Brush BellStroke
        {
            get { return (Brush)GetValue(BellStrokeProperty); }
            set { SetValue(BellStrokeProperty, value); }
        }

        public Brush ClapperBrush
        {
            get { return (Brush)GetValue(ClapperBrushProperty); }
            set { SetValue(ClapperBrushProperty, value); }
        }

        public double RingSpeedRatio
        {
            get { return (double)GetValue(RingSpeedRatioProperty); }
            set { SetValue(RingSpeedRatioProperty, value); }
        }

        public bool IsRinging
        {
            get { return _isRinging; }
            set
            {
                // Repeated assignments of the same value are ignored, so a second true does not
                // restart the start animation.
                if (_isRinging == value)
                    return;

                _isRinging = value;
                if (_isRinging)
                {
                    StartRingStoryboard.Begin();
                }
                else
                {
                    // Pausing the start storyboard also stops it from completing, so its Completed
                    // handler cannot launch the ring loop after a stop.
                    StartRingStoryboard.Pause();
                    RingStoryboard.Pause();
                    StopRingStoryboard.Begin();
                }
            }
        }

        public Bell()
        {
            InitializeComponent();
            this._originalSize = new Size(
                this.LayoutRoot.Width,
                this.LayoutRoot.Height
                );
            StartRingStoryboard.Completed += delegate { RingStoryboard.Begin(); };
        }

        void OnScaleChanged(double newScale)
        {
            // Example: a 40×40 root at Scale 1.5 becomes 60×60, and setting Scale 2 afterwards
            // gives 80×80, not 120×120.
            LayoutRoot.Width = _originalSize.Width * newScale;
            LayoutRoot.Height = _originalSize.Height * newScale;
            BellScaleTransform.ScaleX = newScale;
            BellScaleTransform.ScaleY = newScale;
        }

        /// <summary>
        /// Wraps DependencyProperty.Register so each callback receives the Bell and the new value
        /// already cast to T.
        /// </summary>
        static DependencyProperty RegisterProperty<T>(string name, Action<Bell, T> onChange)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(Bell),
                new PropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    onChange((Bell)d, (T)e.NewValue);
                })
            );
        }
    }
}
