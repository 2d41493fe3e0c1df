/*
 * A keypad panel for entering a reminder time: each digit, Clear and PM button raises
 * ClockKeyPress with its key, leaving the time logic to subscribers. Three toggle buttons expose
 * the reminder kind, read back in Once, Daily order with Disabled as the fallback. The PM key is
 * shown only while the model uses the twelve-hour format, and an info line switches to a red error
 * text while IsInvalidTime is set.
 */
namespace ReminderTiles {
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  public partial class ReminderPanel: UserControl {
    private bool _isInvalidTime;

    public bool IsInvalidTime {
      get { return _isInvalidTime; }
      set {
        if (_isInvalidTime != value) {
          _isInvalidTime = value;
          UpdateInfoTextBlock();
        }
      }
    }

    public ReminderKind ReminderKind {
      get {
        if (OnceButton.IsChecked.Value) {
          return ReminderKind.Once;
        }
        if (DailyButton.IsChecked.Value) {
          return ReminderKind.Daily;
        }
        return ReminderKind.Disabled;
      }
      set {
        switch (value) {
        case ReminderKind.Once: 
          OnceButton.IsChecked = true;
          break;
        case ReminderKind.Daily:
          DailyButton.IsChecked = true;
          break;
        // Any value other than Once or Daily, including Disabled, checks the None button.
        default:
          NoneButton.IsChecked = true;
          break;
        }
      }
    }

    public event EventHandler<ClockKeyPressEventArgs> ClockKeyPress;

    public ReminderPanel() {
      InitializeComponent();

      Digit0Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit0);
      Digit1Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit1);
      Digit2Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit2);
      Digit3Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit3);
      Digit4Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit4);
      Digit5Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit5);
      Digit6Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit6);
      Digit7Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit7);
      Digit8Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit8);
      Digit9Button.Click += (s, e) => OnClockKeyPress(ClockKey.Digit9);
      ClearButton.Click += (s, e) => OnClockKeyPress(ClockKey.Clear);
      PmButton.Click += (s, e) => OnClockKeyPress(ClockKey.Pm);

      _modelEvents = Model.Current.GetEvents();
      // The PM key only matters in twelve-hour format, so its visibility follows
      // Model.Current.TimeFormat, tied to the TimeFormatChanged event.
      Util.NowAndWhen(() => PmButton.SetVisible(Model.Current.TimeFormat == TimeFormat.TwelveHour), ref _modelEvents.TimeFormatChanged);
      // The info line is drawn once here because the setter only repaints when IsInvalidTime
      // actually changes, and it starts false.
      UpdateInfoTextBlock();
    }

    Model.Events _modelEvents;

    /// <summary>
    /// With no subscriber attached, a key press is dropped.
    /// </summary>
    private void OnClockKeyPress(ClockKey key) {
      if (ClockKeyPress != null) {
        ClockKeyPress(this, new ClockKeyPressEventArgs { Key = key });
      }
    }

    private void UpdateInfoTextBlock() {
      if (IsInvalidTime) {
        InfoTextBlock.Foreground = new SolidColorBrush(Colors.Red);
        InfoTextBlock.Text = "时间无效";
      }
      else {
        InfoTextBlock.Foreground = (Brush)Application.Current.Resources["PhoneForegroundBrush"];
        InfoTextBlock.Text = "输入时间 (HH:MM)";
      }
    }
  }

  public class ClockKeyPressEventArgs: EventArgs {
    public ClockKey Key;
  }
}
