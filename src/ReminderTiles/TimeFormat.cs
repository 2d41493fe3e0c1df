/*
 * Time display formats; SettingsPage parses these names from picker tags.
 */
namespace ReminderTiles {
  public enum TimeFormat {
    TwelveHour,
    TwentyFourHour,
    TwentyFourHourLeadingZero,
  }
}
