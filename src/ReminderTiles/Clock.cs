using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ReminderTiles
{
    public partial class Clock : UserControl
    {
        /// <summary>
        /// The Background brush of the clock. Default is Transparent.
        /// </summary>
        public new Brush Background
        {
            get
            {
                return base.Background;
            }

            set
            {
                base.Background = value;

                // A null value still leaves the visible rectangle filled, falling back to a
                // transparent brush, so clearing Background never leaves a stale fill behind.
                BackgroundRectangle.Fill = (value != null) ? value : Util.TransparentBrush;
            }
        }

        /// <summary>
        /// Identifies the "Scale" dependency property, which determines the size of the clock, in terms of a scale factor
        /// applied to a certain internal Canvas.  The default is 1.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale",
            typeof(double),
            typeof(Clock),
            new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                ((Clock)d).OnScaleChanged();
            })
        );
        /// <summary>
        /// Gets/sets how scaled the clock display should be.  Allows resizing the display.
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// Identifies the "Brush" dependency property, which determines the brush with which the characters on the clock
        /// should be drawn.  Default is Transparent.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush",
            typeof(Brush),
            typeof(Clock),
            new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                ((Clock)d).OnBrushChanged();
            })
        );
        /// <summary>
        /// Gets/sets the brush with which the characters on the clock should be drawn.
        /// </summary>
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        /// <summary>
        /// Identifies the "IsIntervalMode" dependency property, which determines whether the value stored by this
        /// instance represents an absolute time of day, or a beginning/ending pair of times.  Default is false.
        /// </summary>
        public static readonly DependencyProperty IsIntervalModeProperty = DependencyProperty.Register(
            "IsIntervalMode",
            typeof(bool),
            typeof(Clock),
            new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                ((Clock)d).OnIsIntervalModeOrTimeFormatChanged();
            })
        );
        /// <summary>
        /// Gets/sets whether this instance represents an absolute time of day (false), or a beginning/ending pair of times (true).
        /// </summary>
        public bool IsIntervalMode
        {
            get { return (bool)GetValue(IsIntervalModeProperty); }
            set { SetValue(IsIntervalModeProperty, value); }
        }

        /// <summary>
        /// Identifies the "TimeFormat" dependency property, which determines whether the time should be displayed in 12-hour format, 24-hour
        /// format, or leading-zero 24-hour format.  Default is TwelveHour.
        /// </summary>
        public static readonly DependencyProperty TimeFormatProperty = DependencyProperty.Register(
            "TimeFormat",
            typeof(TimeFormat),
            typeof(Clock),
            new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                ((Clock)d).OnIsIntervalModeOrTimeFormatChanged();
            })
        );
        /// <summary>
        /// Gets/sets the format in which the time should be displayed.
        /// </summary>
        public TimeFormat TimeFormat
        {
            get { return (TimeFormat)GetValue(TimeFormatProperty); }
            set { SetValue(TimeFormatProperty, value); }
        }


        private bool IsPm
        {
            get
            {
                return AmPmIndicator.Text.Equals("p", StringComparison.Ordinal);
            }

            set
            {
                AmPmIndicator.Text = value ? "p" : "a";
            }
        }

        private bool ShouldShowAmPmIndicator
        {
            get
            {
                return !IsIntervalMode && TimeFormat == TimeFormat.TwelveHour;
            }
        }

        /// <summary>
        /// The time displayed by this clock.  Should only be accessed if State==ClockState.Valid; throws InvalidOperationException otherwise.
        /// If IsIntervalMode==false, accessing this property is a synonym for accessing the Time property.
        /// However, if IsIntervalMode==true, this property has different behavior:
        ///     reading this property simply yields the beginning/starting time of the interval being displayed (use EndingTime to get the ending time), while
        ///     writing this property causes both times to be set to same time of day (use EndingTime to reset the ending time after setting this property).
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                if (State != ClockState.Valid)
                {
                    throw new InvalidOperationException("Clock.State isn't Valid, so Clock.Time is meaningless");
                }

                return _time;
            }

            set
            {
                // Only Hours and Minutes are read, so any days, seconds or milliseconds in the
                // value are dropped from the display but still kept in _time.
                int hours = value.Hours;
                int minutes = value.Minutes;
                if (IsIntervalMode)  // interval mode ignores the possibility of being PM
                {
                    // Interval mode shows hours as entered, with no 12-hour folding; a zero tens
                    // digit is hidden (-1) instead of drawn, e.g. 05:30 displays as " 5:30".
                    int leadingDigit = hours / 10;  // will be 0, 1, or 2
                    Display(leadingDigit > 0 ? leadingDigit : -1, hours % 10, minutes / 10, minutes % 10, false /* ignore PM */);
                }
                else  // absolute mode
                {
                    bool isPm;
                    if (TimeFormat == TimeFormat.TwelveHour)
                    {
                        // In twelve-hour format 0:xx becomes 12:xx a and 13:xx becomes 1:xx p;
                        // 12:xx stays 12 and is marked PM.
                        if (hours == 0)  // midnight
                        {
                            hours = 12;
                            isPm = false;
                        }
                        else if (hours < 12)
                        {
                            isPm = false;
                        }
                        else if (hours == 12) // noon
                        {
                            isPm = true;
                        }
                        else
                        {
                            isPm = true;
                            hours -= 12;
                        }
                    }
                    else
                    {
                        isPm = false;
                    }

                    int leadingDigit = hours / 10;  // will be 0, 1, or 2
                    // The leading zero is drawn only in the leading-zero 24-hour format; otherwise
                    // a 0 tens digit becomes -1 so the slot collapses, e.g. 9:05 a hides the first
                    // digit.
                    Display((leadingDigit > 0 || TimeFormat == TimeFormat.TwentyFourHourLeadingZero) ? leadingDigit : -1, hours % 10, minutes / 10, minutes % 10, isPm);
                }
                _time = value;
                // The state is set after the digits are drawn, and the next digit typed starts a
                // fresh time instead of shifting into this one.
                State = ClockState.Valid;
                _nextEnteredDigitStartsNewTime = true;
            }
        }

        /// <summary>
        /// The state of the clock (valid, invalid, partial, or blank).
        /// Reading this property returns the value that was last written to it (it doesn't have to
        /// compute a value to read).
        /// As a side effect, setting this property to ClockState.Blank or ClockState.BlankInvalid clears the display; other settings
        /// don't immediately affect the displayed digits.
        /// </summary>
        public ClockState State
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;

                switch (value)
                {
                    case ClockState.Blank:
                    case ClockState.BlankInvalid:
                        Display(-1, -1, -1, -1, false /* PM isn't meaningful in this state */);
                        ShouldShowInvalidTimeIndicator = (value == ClockState.BlankInvalid);
                        // TimeSpan.MinValue marks "no time"; Time refuses to return it because the
                        // state is no longer Valid.
                        _time = TimeSpan.MinValue;
                        _nextEnteredDigitStartsNewTime = true;
                        break;

                    case ClockState.Partial:
                    case ClockState.PartialInvalid:
                    case ClockState.Valid:
                        // These states leave the digits alone and only update the invalid
                        // indicator. Its setter raises the change event only when the flag
                        // actually flips.
                        ShouldShowInvalidTimeIndicator = (value == ClockState.PartialInvalid);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// If true (the default), the state of this instance will be updated on the next EnterKey(), and Clock.ValidateTime will
        /// evaluate to either true or false, based on the validity of the entered time.  If false, the digits on the clock will continue
        /// to be displayed, and Clock.ValidateTime won't force a recalculation of the state.
        /// </summary>
        public bool IsValidating
        {
            get { return _isValidating; }
            set
            {
                _isValidating = value;

                // set flag if turning IsValidating on, so that the next entered digit will replace the display
                if (value)
                {
                    // Turning validation on makes the next digit clear the display. Any validation
                    // that follows may overwrite State and _time straight away.
                    _nextEnteredDigitStartsNewTime = true;

                    // run a validation now
                    ValidateIfValidating();
                }
            }
        }

        /// <summary>
        /// True if the user has entered an invalid time.  Use this in conjunction with IsValidating, ValidateTime(), and EnterKey() to work with the clock
        /// on a key-by-key basis or in big batches.  <seealso cref="IsValidating"/>
        /// </summary>
        public bool ShouldShowInvalidTimeIndicator
        {
            get { return _shouldShowInvalidTimeIndicator; }
            set
            {
                if (_shouldShowInvalidTimeIndicator != value)
                {
                    _shouldShowInvalidTimeIndicator = value;

                    if (ShouldShowInvalidTimeIndicatorChanged != null)
                    {
                        ShouldShowInvalidTimeIndicatorChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler ShouldShowInvalidTimeIndicatorChanged;
        private bool _shouldShowInvalidTimeIndicator;

        /// <summary>
        /// Constructor for Clock
        /// </summary>
        public Clock()
        {
            InitializeComponent();

            // Setup defaults

            Scale = 1.0;

            // Called once here because the Scale property-changed callback may not fire when 1.0
            // is set as the value.
            UpdateLayoutRootSize();
        }

        /// <summary>
        /// Validates the time, setting the internal value (accessible via the Time property) and changing the State to Valid, if the
        /// time on the clock is valid.  Otherwise, the State will become either BlankInvalid or PartialInvalid.
        /// The IsValidating property remains true until set to false by the caller.  <seealso cref="IsValidating"/>
        /// </summary>
        /// <returns>True if the time on the clock contains a valid time, false otherwise.</returns>
        public bool ValidateTime()
        {
            // Setting the property runs a validation pass through its setter even when it is
            // already true, so this call always recomputes State.
            IsValidating = true;
            return (State == ClockState.Valid);
        }

        /// <summary>
        /// Alters the state of the clock.
        /// Supported values of key are all digits (represented as ClockKey.Digit0 through ClockKey.Digit9), ClockKey.Clear, and ClockKey.Pm.
        /// If IsValidating==true, the time will also be validated, as in ValidateTime.
        /// </summary>
        public void EnterKey(ClockKey key)
        {
            if (key >= ClockKey.Digit0 && key <= ClockKey.Digit9)
            {
                if (_nextEnteredDigitStartsNewTime)
                {
                    // The first digit after a finished time blanks the display and stops
                    // validating, so entering 1, 2, 3, 0 builds up 12:30 without each partial
                    // digit being judged.
                    State = ClockState.Blank;
                    IsValidating = false;
                    _nextEnteredDigitStartsNewTime = false;
                }

                // shift the digits over and add this one as the last digit
                Display(Digit2.Value, Digit1.Value, Digit0.Value, (int)key, IsPm);
                // The backing field is written directly so the display is not cleared; Blank would
                // blank it through the State setter.
                _state = ClockState.Partial;

                ValidateIfValidating();
            }
            else if (key == ClockKey.Clear)
            {
                State = ClockState.Blank;
                IsValidating = false;
            }
            else if (key == ClockKey.Pm)
            {
                // The PM key flips the indicator and then forces validation; the flag is set again
                // afterward because ValidateTime may leave it on only through IsValidating.
                IsPm = !IsPm;
                ValidateTime();
                _nextEnteredDigitStartsNewTime = true;
            }
        }

        private TimeSpan _time;
        private ClockState _state;
        private bool _isValidating;
        private bool _nextEnteredDigitStartsNewTime;

        /// <summary>
        /// Formats a TimeSpan according to a TimeFormat.
        /// </summary>
        /// <param name="time">The time to be formatted.</param>
        /// <param name="timeFormat">The format in which to return the time.</param>
        /// <returns>The formatted time.</returns>
        public static string FormatTime(TimeSpan time, TimeFormat timeFormat)
        {
            DateTime dt = DateTime.MinValue;
            // Adding the span to DateTime.MinValue lets DateTime format strings such as "h:mm"
            // render a time of day; a span of 24 hours or more rolls over into the next day.
            dt = dt.Add(time);

            switch (timeFormat)
            {
                case TimeFormat.TwelveHour:
                    return dt.ToString("h:mm") + ((time.Hours < 12) ? "a" : "p");

                case TimeFormat.TwentyFourHour:
                    return dt.ToString("H:mm");

                case TimeFormat.TwentyFourHourLeadingZero:
                    return dt.ToString("HH:mm");
            }

            // Any value outside the enum falls back to the twelve-hour form.
            return dt.ToString("h:mm") + ((time.Hours < 12) ? "a" : "p");
        }

        private void OnScaleChanged()
        {
            TheScaleTransform.ScaleX = TheScaleTransform.ScaleY = Scale;
            UpdateLayoutRootSize();
        }

        private void OnBrushChanged()
        {
            Brush brush = Brush;
            Digit0.Brush = brush;
            Digit1.Brush = brush;
            ColonTop.Fill = brush;
            ColonBottom.Fill = brush;
            Digit2.Brush = brush;
            Digit3.Brush = brush;
            AmPmIndicator.Foreground = brush;
        }

        private void OnIsIntervalModeOrTimeFormatChanged()
        {
            if (State == ClockState.Valid)
            {
                // Assigning the stored time to itself redraws the digits under the new mode or
                // format, e.g. 14:00 turns into 2:00 p after switching to twelve-hour.
                Time = _time;  // re-display the current time
            }

            AmPmIndicator.SetVisible(ShouldShowAmPmIndicator);
            UpdateLayoutRootSize();
        }

        private void UpdateLayoutRootSize()
        {
            double width = FullWidth;

            double height = InnerGrid.Height;

            // The width shrinks by 75 when the leading digit is hidden and by 66 when there is no
            // AM/PM marker, e.g. 346-75-66=205 before scaling.
            if (Digit3.Value < 0)
            {
                width -= LeadingDigitSpace;
            }

            if (!ShouldShowAmPmIndicator)
            {
                width -= AmPmSpace;
            }

            BackgroundRectangle.Width = width;

            width *= Scale;
            height *= Scale;

            // A 0.1 tolerance avoids re-setting the size, and triggering a layout pass, over
            // rounding noise.
            if (!LayoutRoot.Width.IsNear(width, 0.1))
            {
                LayoutRoot.Width = width;
            }

            if (!LayoutRoot.Height.IsNear(height, 0.1))
            {
                LayoutRoot.Height = height;
            }
        }

        private void ValidateIfValidating()
        {
            if (!IsValidating)
            {
                return;
            }

            TimeSpan time;
            ClockState state;
            GetTimeAndStateFromDisplay(out time, out state);

            if (state == ClockState.Valid)
            {
                // This call to set Time has two purposes: all the unused digits beyond the state's digit count have to be
                // hidden (otherwise things like "70 a" remain on the display); and sub-digits of the validated digits
                // have to be displayed using our standard normalization conventions (e.g. "14" can be entered by the user,
                // but after formatting resolves to "02:14 p").  This call to set Time takes care of both those things.
                this.Time = time;
            }
            else
            {
                _time = TimeSpan.MinValue;
            }

            State = state;
        }

        private void GetTimeAndStateFromDisplay(out TimeSpan time, out ClockState state)
        {
            if (IsIntervalMode)
            {
                GetTimeAndStateFromDisplay_IntervalMode(out time, out state);
            }
            else
            {
                GetTimeAndStateFromDisplay_NonIntervalMode(out time, out state);
            }
        }

        private void GetTimeAndStateFromDisplay_IntervalMode(out TimeSpan time, out ClockState state)
        {
            int hours = Digit3.ValueOrZero * 10 + Digit2.ValueOrZero;
            int minutes = Digit1.ValueOrZero * 10 + Digit0.ValueOrZero;
            int n;

            if (minutes > 59)
            {
                // With no hours entered, a minutes value over 59 is read as a count of minutes,
                // e.g. "90" becomes 1:30. TimeSpan carries the extra minutes into the hours.
                if (hours == 0)
                {
                    n = hours * 100 + minutes;
                }
                else
                {
                    time = TimeSpan.MinValue;
                    state = ClockState.PartialInvalid;
                    return;
                }
            }
            else
            {
                n = hours * 60 + minutes;
            }

            // The result must stay under a full day; with hours entered this checks that
            // hours*60+minutes is below 1440.
            if (n >= 24 * 60)
            {
                time = TimeSpan.MinValue;
                state = ClockState.PartialInvalid;
                return;
            }

            try
            {
                time = new TimeSpan(hours, minutes, 0);
                state = ClockState.Valid;
            }
            catch (ArgumentOutOfRangeException)
            {
                time = TimeSpan.MinValue;
                state = ClockState.PartialInvalid;
            }
        }

        private void GetTimeAndStateFromDisplay_NonIntervalMode(out TimeSpan time, out ClockState state)
        {
            // n holds the last two digits; blank digits count as zero through ValueOrZero.
            int n = Digit1.ValueOrZero * 10 + Digit0.ValueOrZero;

            // With only one or two digits entered, the number is taken as whole hours: "7" with PM
            // gives 19:00, "12" with PM gives noon, and without PM "0" to "23" are accepted.
            if (Digit2.Value < 0)
            {
                if (Digit0.Value >= 0)
                {
                    if (IsPm)
                    {
                        if (n >= 1 && n <= 11)
                        {
                            time = new TimeSpan(n + 12, 0, 0);
                            state = ClockState.Valid;
                            return;
                        }
                        else if (n == 12)  // noon
                        {
                            time = new TimeSpan(12, 0, 0);
                            state = ClockState.Valid;
                            return;
                        }
                    }
                    else
                    {
                        if (n < 24)
                        {
                            time = new TimeSpan(n, 0, 0);
                            state = ClockState.Valid;
                            return;
                        }
                    }
                }
                else
                {
                    // No digits at all is reported as blank-invalid rather than partial-invalid.
                    time = TimeSpan.MinValue;
                    state = ClockState.BlankInvalid;
                    return;
                }

                time = TimeSpan.MinValue;
                state = ClockState.PartialInvalid;
            }
            else
            {
                int hours = Digit3.ValueOrZero * 10 + Digit2.ValueOrZero;

                if (TimeFormat == TimeFormat.TwelveHour)
                {
                    // Twelve-hour entry also accepts 13 to 23 as they are, but PM is added only
                    // below 12, and 12 without PM means midnight.
                    if (hours >= 24)
                    {
                        time = TimeSpan.MinValue;
                        state = ClockState.PartialInvalid;
                        return;
                    }

                    if (hours == 12)     // hours value of 12 could be special - noon or midnight
                    {
                        if (!IsPm)   // midnight
                        {
                            hours = 0;
                        }
                    }
                    else if (IsPm && hours < 12)
                    {
                        hours += 12;
                    }
                }

                if (hours > 23 || n > 59)
                {
                    time = TimeSpan.MinValue;
                    state = ClockState.PartialInvalid;
                    return;
                }

                try
                {
                    time = new TimeSpan(hours, n, 0);
                    state = ClockState.Valid;
                }
                catch (ArgumentOutOfRangeException)
                {
                    time = TimeSpan.MinValue;
                    state = ClockState.PartialInvalid;
                }
            }
        }

        private void Display(int digit3, int digit2, int digit1, int digit0, bool isPm)
        {
            Digit3.Value = digit3;
            Digit2.Value = digit2;
            Digit1.Value = digit1;
            Digit0.Value = digit0;
            IsPm = isPm;

            // update the leading-space translate transforms, if necessary
            bool transformsOnScreen = LeadingSpaceTransform.X == 0.0;
            bool leadingDigitVisible = digit3 >= 0;

            if (transformsOnScreen != leadingDigitVisible)
            {
                if (leadingDigitVisible)
                {
                    LeadingSpaceTransform.X = 0.0;
                }
                else
                {
                    LeadingSpaceTransform.X = -LeadingDigitSpace;
                }

                // The background moves the opposite way, so the background stays in place while
                // the digits slide left.
                BackgroundTransform.X = -LeadingSpaceTransform.X;

                UpdateLayoutRootSize();
            }
        }

        const int FullWidth = 346;
        const int LeadingDigitSpace = 75;
        const int AmPmSpace = 66;
    }
}
