public static class AppVersionInfo {
  public const string MajorVersion = "1";
  public const string MinorVersion = "1";
  public const string BuildNumber = "1";
  public const string Revision = "0";
  public const string ThreePartVersion = MajorVersion + "." + MinorVersion + "." + BuildNumber;
  public const string FourPartVersion = ThreePartVersion + "." + Revision;
}
