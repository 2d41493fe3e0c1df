/*
 * Reminder modes; Disabled is zero, the enum's default value.
 */
namespace ReminderTiles {
  public enum ReminderKind {
    Disabled,
    Once,
    Daily,
  }
}
