/*
 * Container theme choices; Auto is zero, the enum's default value.
 */
namespace VelleRo {
  public enum ContainerTheme {
    Auto,
    Dark,
    Light,
  }
}
