/*
 * Draws a 60 by 60 round icon button whose icon, ring colour and pressed look are all generated
 * from one image resource. Changing ImagePath or ContainerTheme rebuilds three bitmaps (unpressed,
 * pressed and disabled), while IsEnabled and IsReversed only choose among them, and none of this
 * happens until the control has loaded. A touch shows the pressed bitmap and lifts the button,
 * dragging off the square restores the normal look, and Click is raised only if the finger is
 * still inside on release. IsReversed swaps the resting and pressed bitmaps, so the button can
 * show a lasting on state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace VelleRo
{
    public class RoundButton : Grid
    {
        /// <summary>
        /// Disabled opacity out of 256: 105/256 is 0.41015625, the same factor SelectIconImage
        /// applies to the ring.
        /// </summary>
        private const int DisabledOpacityByte = 105;

        /// <summary>
        /// A new image path or theme rebuilds every bitmap; the callback runs only when the value
        /// actually changes.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath",
                                        typeof (string),
                                        typeof (RoundButton),
                                        new PropertyMetadata(
                                            (d, e) =>
                                                {
                                                    ((RoundButton) d).UpdateUi(updateBitmaps: true);
                                                }
                                            ));


        public static readonly DependencyProperty ContainerThemeProperty =
            DependencyProperty.Register("ContainerTheme",
                                        typeof (ContainerTheme),
                                        typeof (RoundButton),
                                        new PropertyMetadata(
                                            (d, e) =>
                                                {
                                                    ((RoundButton) d).UpdateUi(updateBitmaps: true);
                                                }
                                            ));

        public string ImagePath
        {
            get { return (string) GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        public ContainerTheme ContainerTheme
        {
            get { return (ContainerTheme) GetValue(ContainerThemeProperty); }
            set { SetValue(ContainerThemeProperty, value); }
        }

        /// <summary>
        /// Only reselects the shown bitmap, since the disabled bitmap already exists. The default
        /// is false, and the constructor overrides it.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled",
                                        typeof (bool),
                                        typeof (RoundButton),
                                        new PropertyMetadata(
                                            (d, e) =>
                                                {
                                                    ((RoundButton) d).UpdateUi(updateBitmaps: false);
                                                }
                                            ));

        public bool IsEnabled
        {
            get { return (bool) GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsReversedProperty =
            DependencyProperty.Register("IsReversed",
                                        typeof (bool),
                                        typeof (RoundButton),
                                        new PropertyMetadata(
                                            (d, e) =>
                                                {
                                                    ((RoundButton) d).UpdateUi(updateBitmaps: false);
                                                }
                                            ));

        public bool IsReversed
        {
            get { return (bool) GetValue(IsReversedProperty); }
            set { SetValue(IsReversedProperty, value); }
        }

        public event EventHandler Click;

        private readonly TranslateTransform _transform = new TranslateTransform();

        /// <summary>
        /// The transparent background lets the whole square take touches, not only the drawn
        /// pixels.
        /// </summary>
        public RoundButton()
        {
            Width = 60.0;
            Height = 60.0;

            Background = Util.TransparentBrush;
            // This runs the change callback before _image exists, and UpdateUi returns early
            // because the control has not loaded yet.
            IsEnabled = true;

            // Stretch.None keeps the icon at its pixel size, and the clip trims it to a circle of
            // radius 22 about (24, 24) in the image's own coordinates, so a pressed bitmap's
            // filled background shows as a disc.
            _image = new Image
                         {
                             Stretch = Stretch.None,
                             Clip = new EllipseGeometry
                                        {
                                            Center = new Point(24.0, 24.0),
                                            RadiusX = 22.0,
                                            RadiusY = 22.0
                                        }
                         };
            Children.Add(_image);

            // The ring sits above the image, centred in the cell; its Stroke is set only after
            // bitmaps have been built.
            _circle = new Ellipse
                          {
                              Height = 47,
                              Width = 47,
                              StrokeThickness = 3,
                              HorizontalAlignment = HorizontalAlignment.Center,
                              VerticalAlignment = VerticalAlignment.Center,
                          };
            Children.Add(_circle);

            RenderTransform = _transform;


            Loaded += RoundButton_Loaded;
            ManipulationStarted += RoundButton_ManipulationStarted;
            ManipulationDelta += RoundButton_ManipulationDelta;
            ManipulationCompleted += RoundButton_ManipulationCompleted;
        }

        private void RoundButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Bitmaps are first built here, since every earlier property change was skipped.
            _isLoaded = true;
            UpdateUi(true);
        }

        //==============
        #region State Handling
        private bool _isLoaded;
        private WriteableBitmap _unpressedBitmap;
        private WriteableBitmap _pressedBitmap;
        private WriteableBitmap _disabledBitmap;
        private Image _image;
        private Ellipse _circle;
        /// <summary>
        /// Set true on a press and updated on each drag step; Click depends on its value at
        /// release.
        /// </summary>
        private bool _fingerIsOverButton;


        private void RoundButton_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Each manipulation step checks IsEnabled on its own, so a disabled button ignores
            // touches.
            if (IsEnabled)
            {
                _fingerIsOverButton = true;
                ShowButtonAsPressed(true);
            }
        }

        private void RoundButton_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (IsEnabled)
            {
                var fingerLocation = e.GetFingerLocation(this);
                // Inside means within [0, Width) by [0, Height) relative to the button: (30, 59)
                // is inside, while (30, 60) and (-1, 10) are outside. Moving back inside shows the
                // pressed look again.
                _fingerIsOverButton = fingerLocation.X >= 0.0 && fingerLocation.Y >= 0.0 &&
                                        fingerLocation.X < Width && fingerLocation.Y < Height;

                ShowButtonAsPressed(_fingerIsOverButton);
            }
        }

        private void RoundButton_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (IsEnabled)
            {
                // The look is restored whether or not the finger is still over the button.
                ShowButtonAsPressed(false);
                if (_fingerIsOverButton)
                {
                    if (Click != null)
                    {
                        Click(this, EventArgs.Empty);
                    }
                }
            }
        }

        private void UpdateUi(bool updateBitmaps)
        {
            // Before Loaded nothing is computed or drawn, and RoundButton_Loaded then catches up
            // with a full rebuild.
            if (_isLoaded)
            {
                if (updateBitmaps)
                {
                    UpdateBitmaps();
                }
                SelectIconImage();
            }
        }

        private void UpdateBitmaps()
        {
            // A null path, a bad URI or a missing resource each clears the image and the bitmaps,
            // so SelectIconImage does not put an earlier icon back.
            if (ImagePath == null)
            {
                _image.Source = _unpressedBitmap = _pressedBitmap = _disabledBitmap = null;
                return;
            }
            Uri imageUri;
            try
            {
                imageUri = new Uri(ImagePath, UriKind.Relative);
            }
            catch (UriFormatException)
            {
                _image.Source = _unpressedBitmap = _pressedBitmap = _disabledBitmap = null;
                return;
            }
            var streamResource = Application.GetResourceStream(imageUri);
            if (streamResource == null)
            {
                _image.Source = _unpressedBitmap = _pressedBitmap = _disabledBitmap = null;
                return;
            }
            var image = new BitmapImage();
            using (var stream = streamResource.Stream)
            {
                image.SetSource(stream);
            }
            // Wrapping the decoded image in a WriteableBitmap gives pixel access for the inversion
            // and for the loops below.
            _unpressedBitmap = new WriteableBitmap(image);

            bool invert;
            // Auto and any unlisted value follow the phone: they invert when Util.IsLightTheme is
            // true and use PhoneForegroundBrush for the ring. Dark keeps the icon as it is with a
            // white ring, and Light inverts it with a black ring.
            switch (ContainerTheme)
            {
                case ContainerTheme.Auto:
                    {
                        invert = Util.IsLightTheme;
                        _circle.Stroke = (SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"];
                        break;
                    }
                case ContainerTheme.Dark:
                    {
                        invert = false;
                        _circle.Stroke = Util.WhiteBrush;
                        break;
                    }
                case ContainerTheme.Light:
                    {
                        invert = true;
                        _circle.Stroke = Util.BlackBrush;
                        break;
                    }
                default:    //treat like auto
                    {
                        invert = Util.IsLightTheme;
                        _circle.Stroke = (SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"];
                        break;
                    }
            }

            if (invert)
                _unpressedBitmap.InvertColors();

            // Both derived bitmaps use only the alpha channel of these pixels, and their colour
            // comes from the invert flag alone.
            var pixels = _unpressedBitmap.Pixels;
            var pixelCount = pixels.Length;

            // Same size as the source, so index i is the same pixel in both arrays.
            _pressedBitmap = new WriteableBitmap(_unpressedBitmap.PixelWidth, _unpressedBitmap.PixelHeight);
            var destPixels = _pressedBitmap.Pixels;
            for (var i = 0; i < pixelCount; i++)
            {
                // Masking with 0xFF is needed because shifting a negative int sign-extends.
                // Inverting alpha turns the opaque glyph clear and the clear surround opaque: 255
                // becomes 0, 0 becomes 255 and 200 becomes 55.
                var alpha = (pixels[i] >> 24) & 0xFF;
                alpha = 255 - alpha;
                // With invert off, R, G and B are set equal to alpha; since WriteableBitmap.Pixels
                // is premultiplied ARGB, that is white at that opacity, so alpha 55 gives
                // 0x37373737. For alpha of 128 or more the shift by 24 makes the int negative,
                // which is still the intended bit pattern.
                if (invert)
                {
                    //black to white
                    destPixels[i] = alpha << 24; //unmultiplied alpha, so R,G,B are all 0x00
                }
                else
                {
                    //white to black
                    destPixels[i] = (alpha << 24) | (alpha << 16) | (alpha << 8) | alpha;
                }
            }
            // Invalidate makes the bitmap redraw after its Pixels array was written directly.
            _pressedBitmap.Invalidate();

            _disabledBitmap = new WriteableBitmap(_unpressedBitmap.PixelWidth, _unpressedBitmap.PixelHeight);
            destPixels = _disabledBitmap.Pixels;
            for (var i = 0; i < pixelCount; i++)
            {
                var alpha = (pixels[i] >> 24) & 0xFF;
                // Scales alpha by 105/256 and rounds down: 255 gives 104, 128 gives 52 and 0 stays
                // 0.
                alpha = (alpha*DisabledOpacityByte) >> 8;
                if (invert)
                {
                    //black to white
                    destPixels[i] = alpha << 24; //unmultiplied alpha
                }
                else
                {
                    //white to black
                    destPixels[i] = (alpha << 24) | (alpha << 16) | (alpha << 8) | alpha;
                }
            }
            _disabledBitmap.Invalidate();
        }

        /// <summary>
        /// While disabled, IsReversed has no effect and the ring drops to 105/256 opacity.
        /// </summary>
        private void SelectIconImage()
        {
            if (_image != null)
            {
                if (IsEnabled)
                {
                    _image.Source = IsReversed ? _pressedBitmap : _unpressedBitmap;
                    _circle.Opacity = 1.0;
                }
                else
                {
                    _image.Source = _disabledBitmap;
                    _circle.Opacity = 0.41015625;
                }
            }
        }

        private void ShowButtonAsPressed(bool pressed)
        {
            // The current image, not a flag, tells whether the button looks pressed. In reversed
            // mode the pressed look is the unpressed bitmap.
            var isPressed = ReferenceEquals(_image.Source, IsReversed ? _unpressedBitmap : _pressedBitmap);
            // Nothing happens when the look already matches, so repeated drag steps do not restart
            // the animations.
            if (pressed != isPressed)
            {
                if (pressed)
                {
                    _image.Source = IsReversed ? _unpressedBitmap : _pressedBitmap;
                    var storyboard = new Storyboard().For(100);
                    // The press animates the Y offset to -6, which lifts the button.
                    storyboard.Animate(_transform, TranslateTransform.YProperty, -6.0);
                    storyboard.Begin();
                }
                else
                {
                    _image.Source = IsReversed ? _pressedBitmap : _unpressedBitmap;
                    var storyboard = new Storyboard().For(200);
                    storyboard.Animate(_transform, TranslateTransform.YProperty, 0.0);
                    // The drop back to 0 starts only after 300 ms, so even a quick tap shows the
                    // lift.
                    storyboard.BeginTime = TimeSpan.FromMilliseconds(300);
                    storyboard.Begin();
                }
            }
        }
        #endregion
        //==============
    }
}
