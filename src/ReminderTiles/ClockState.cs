/*
 * States of clock entry; Blank is zero, the enum's default value.
 */
namespace ReminderTiles {
  public enum ClockState {
    Blank,
    BlankInvalid,
    Partial,
    PartialInvalid,
    Valid,
  }
}
