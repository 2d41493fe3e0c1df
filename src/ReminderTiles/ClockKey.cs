/*
 * Keys for a clock entry pad: Digit0 through Digit9 have the values 0 through 9, followed by Clear
 * and Pm.
 */
namespace ReminderTiles {
  public enum ClockKey {
    Digit0,
    Digit1,
    Digit2,
    Digit3,
    Digit4,
    Digit5,
    Digit6,
    Digit7,
    Digit8,
    Digit9,
    Clear,
    Pm,
  }
}
