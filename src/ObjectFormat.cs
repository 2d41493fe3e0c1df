/// <summary>
/// Format name plus major and minor version, set only by the constructor; FastBinaryFormatter
/// writes and checks these in stream headers.
/// </summary>
public class ObjectFormat
{
    public string Name { get; private set; }
    public int MajorVersion { get; private set; }
    public int MinorVersion { get; private set; }

    public ObjectFormat(string name, int majorVersion, int minorVersion)
    {
        Name = name;
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
    }
}
