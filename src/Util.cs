/*
 * Shared helpers for a Windows Phone app: lazily cached brushes and theme resources, byte packing,
 * weighted colour distance, isolated-storage file IO, count-prefixed list serialization, system
 * message boxes and launcher tasks, dispatcher-timer deferral, readable durations and colour
 * interpolation. Most helpers stand alone. The cached members keep their first loaded value for as
 * long as the process runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;

public static class Util
{
    /// <summary>
    /// Each brush is created on first use and then shared, so every caller gets the same instance,
    /// and changing its Color would affect all of them.
    /// </summary>
    static SolidColorBrush _blackBrush;
    public static SolidColorBrush BlackBrush
    {
        get
        {
            if (_blackBrush == null) { _blackBrush = new SolidColorBrush(Colors.Black); }
            return _blackBrush;
        }
    }

    static SolidColorBrush _whiteBrush;
    public static SolidColorBrush WhiteBrush
    {
        get
        {
            if (_whiteBrush == null) { _whiteBrush = new SolidColorBrush(Colors.White); }
            return _whiteBrush;
        }
    }

    static SolidColorBrush _transparentBrush;
    public static SolidColorBrush TransparentBrush
    {
        get
        {
            if (_transparentBrush == null) { _transparentBrush = new SolidColorBrush(Colors.Transparent); }
            return _transparentBrush;
        }
    }

    static FontFamily _phoneFontFamilyNormal;
    public static FontFamily PhoneFontFamilyNormal
    {
        get
        {
            if (_phoneFontFamilyNormal == null) { _phoneFontFamilyNormal = (FontFamily)Application.Current.Resources["PhoneFontFamilyNormal"]; }
            return _phoneFontFamilyNormal;
        }
    }

    /// <summary>
    /// A value of 0 doubles as "not yet loaded", so a resource that really is 0 would be reread on
    /// every access.
    /// </summary>
    static double _phoneFontSizeNormal;
    public static double PhoneFontSizeNormal
    {
        get
        {
            if (_phoneFontSizeNormal == 0) { _phoneFontSizeNormal = (double)Application.Current.Resources["PhoneFontSizeNormal"]; }
            return _phoneFontSizeNormal;
        }
    }

    static double _phoneFontSizeMediumLarge;
    public static double PhoneFontSizeMediumLarge
    {
        get
        {
            if (_phoneFontSizeMediumLarge == 0) { _phoneFontSizeMediumLarge = (double)Application.Current.Resources["PhoneFontSizeMediumLarge"]; }
            return _phoneFontSizeMediumLarge;
        }
    }

    /// <summary>
    /// Read fresh on every call, unlike the cached members above, so a theme change is seen.
    /// </summary>
    public static bool IsLightTheme
    {
        get { return (Visibility)Application.Current.Resources["PhoneLightThemeVisibility"] == Visibility.Visible; }
    }

    /// <summary>
    /// Weighted brightness whose weights sum to 1000, so the threshold 170000 equals brightness 170
    /// on a 0–255 scale. For example, pure red gives 255·299 = 76245, which is under the threshold,
    /// so white text is chosen.
    /// </summary>
    public static bool NeedWhiteForeground(Color backgroundColor)
    {
        return (backgroundColor.R * 299 + backgroundColor.G * 587 + backgroundColor.B * 114) <= 170000;
    }

    public static InputScope CreateTextInputScope()
    {
        return new InputScope { Names = { new InputScopeName { NameValue = InputScopeNameValue.Text } } };
    }

    /// <summary>
    /// Returns the lowest byte and shifts the rest down. For negative values &gt;&gt; is arithmetic
    /// and fills with ones, but the masked result is still the correct next byte.
    /// </summary>
    public static byte ShiftOutByte(ref int value)
    {
        byte result = (byte)(value & 0xFF);
        value >>= 8;
        return result;
    }

    /// <summary>
    /// Shifts left 8 bits and ORs b into the low byte. Bytes pushed past the top are lost, so an
    /// int holds the last 4 bytes and a long the last 8.
    /// </summary>
    public static void ShiftInByte(ref int value, byte b)
    {
        value = (value << 8) | b;
    }

    public static byte ShiftOutByte(ref long value)
    {
        byte result = (byte)(value & 0xFF);
        value >>= 8;
        return result;
    }

    public static void ShiftInByte(ref long value, byte b)
    {
        value = (value << 8) | b;
    }

    /// <summary>
    /// Weighted squared RGB distance, with green weighted most and blue least; 0 means identical.
    /// 068 is decimal 68, because C# has no octal literals. The weights sum to 1000, so the maximum
    /// is 1000·255² = 65,025,000, which fits in an int.
    /// </summary>
    public static int GetColorDifference(Color x, Color y)
    {
        int dr = x.R - y.R, dg = x.G - y.G, db = x.B - y.B;
        return 241 * dr * dr + 691 * dg * dg + 068 * db * db;
    }

    /// <summary>
    /// The double overload lets PaintMixture pass unrounded channel values.
    /// </summary>
    public static double GetColorDifference(Color x, double r, double g, double b)
    {
        double dr = x.R - r, dg = x.G - g, db = x.B - b;
        return 241 * dr * dr + 691 * dg * dg + 068 * db * db;
    }

    /// <summary>
    /// With no args the format is returned unchanged, so braces in it are never parsed.
    /// </summary>
    public static string Format(string format, params object[] args)
    {
        if (args.Length > 0) { return String.Format(format, args); }
        return format;
    }

    /// <summary>
    /// The buffer is sized from the file length and filled by a single Read call. FileMode.Open
    /// makes a missing file throw.
    /// </summary>
    public static byte[] LoadBufferFromIsolatedStorageFile(string path)
    {
        using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
        using (var file = new IsolatedStorageFileStream(path, FileMode.Open, storage))
        {
            var length = (int)file.Length;
            var buffer = new byte[length];
            file.Read(buffer, 0, length);
            return buffer;
        }
    }

    /// <summary>
    /// The reader and stream are disposed when action returns, so action must finish with the
    /// reader before returning.
    /// </summary>
    public static T BufferToBinaryReader<T>(byte[] buffer, Func<BinaryReader, T> action)
    {
        using (var stream = new MemoryStream(buffer, false))
        using (var reader = new BinaryReader(stream))
        {
            return action(reader);
        }
    }

    /// <summary>
    /// GetBuffer returns the stream's whole internal array, which can be longer than the written
    /// data. length, taken from Position after flushing, marks the used part, so use it rather than
    /// buffer.Length.
    /// </summary>
    public static void BinaryWriterToBuffer(Action<BinaryWriter> action, out byte[] buffer, out int length)
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new BinaryWriter(stream))
            {
                action(writer);
                writer.Flush();
                length = (int)stream.Position;
            }
            buffer = stream.GetBuffer();
        }
    }

    public static void SaveBufferToIsolatedStorageFile(byte[] buffer, string path)
    {
        SaveBufferToIsolatedStorageFile(buffer, 0, buffer.Length, path);
    }

    /// <summary>
    /// Creates the parent directory first when the path has one; a bare file name gives an empty
    /// directory name, so this step is skipped. FileMode.Create overwrites any existing file.
    /// </summary>
    public static void SaveBufferToIsolatedStorageFile(byte[] buffer, int offset, int length, string path)
    {
        using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
        {
            var directoryName = Path.GetDirectoryName(path);
            if (directoryName.Length > 0) { storage.CreateDirectory(directoryName); }
            using (var file = new IsolatedStorageFileStream(path, FileMode.Create, storage))
            {
                file.Write(buffer, offset, length);
            }
        }
    }

    /// <summary>
    /// Reads an int count and then that many values with Read&lt;T&gt;, pairing with
    /// WriteListWithCount. A negative count makes the List constructor throw.
    /// </summary>
    public static List<T> ReadListWithCount<T>(ObjectReader reader)
    {
        var count = reader.Read<int>();
        var result = new List<T>(count);
        while (count-- > 0)
        {
            result.Add(reader.Read<T>());
        }
        return result;
    }

    /// <summary>
    /// Writes the count first and then each item as an aggregate through aggregateIO.
    /// </summary>
    public static void WriteListWithCount<T>(List<T> list, ObjectWriter writer, AggregateIO<T> aggregateIO)
    {
        writer.Write(list.Count);
        foreach (var i in list)
        {
            writer.Write(i, aggregateIO);
        }
    }

    /// <summary>
    /// Text longer than 255 characters is cut to 252 characters plus "...", which is 255 in total.
    /// EndShowMessageBox waits for the box to close and returns the pressed button's index; a null
    /// result becomes -1.
    /// </summary>
    public static int ShowCustomMessageBox(string title, string text, params string[] buttons)
    {
        if (text.Length > 255) { text = text.Substring(0, 252) + "..."; }
        int? result = Guide.EndShowMessageBox(Guide.BeginShowMessageBox(title, text, buttons, 0, MessageBoxIcon.None, r => { }, null));
        if (result.HasValue) { return result.Value; }
        return -1;
    }

    /// <summary>
    /// An InvalidOperationException from Show is swallowed, so a failed launch does nothing.
    /// </summary>
    public static void BrowseToUrl(string url)
    {
        var task = new WebBrowserTask { Uri = new Uri(url) };
        try
        {
            task.Show();
        }
        catch (InvalidOperationException) { }
    }

    public static void ComposeEmail(string to, string subject, string body = "")
    {
        var task = new EmailComposeTask { To = to, Subject = subject, Body = body };
        try
        {
            task.Show();
        }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// One-shot timer: it stops before action runs, so action runs once, on the dispatcher, no
    /// sooner than the interval.
    /// </summary>
    public static void RunAsync(int milliseconds, Action action)
    {
        var timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
        timer.Start();
        timer.Tick += delegate
        {
            timer.Stop();
            action();
        };
    }

    /// <summary>
    /// A 1 ms delay defers action to a later dispatcher pass instead of running it inline.
    /// </summary>
    public static void RunAsync(Action action)
    {
        RunAsync(1, action);
    }

    public static void Swap<T>(ref T x, ref T y)
    {
        T temp = x;
        x = y;
        y = temp;
    }

    public static string FormatDuration(TimeSpan duration)
    {
        var buffer = new StringBuilder(50);
        FormatDuration(duration, buffer);
        return buffer.ToString();
    }

    /// <summary>
    /// Picks a format by size. Under 60 s it shows seconds; under 4 min, minutes plus any leftover
    /// seconds; under 60 min, whole minutes; under 4 h, hours plus leftover minutes; otherwise
    /// whole hours. For example, 200 s gives "3 minutes, 20 seconds" and 3725 s gives "1 hour, 2
    /// minutes". Units are floored, and a negative duration gives "now".
    /// </summary>
    public static void FormatDuration(TimeSpan duration, StringBuilder str)
    {
        var seconds = (int)Math.Floor(duration.TotalSeconds);
        var minutes = (int)Math.Floor(duration.TotalMinutes);
        var hours = (int)Math.Floor(duration.TotalHours);
        if (seconds < 0) { str.Append("now"); return; }
        if (seconds < 60)
        {
            Seconds(seconds, str);
            return;
        }
        if (minutes < 4)
        {
            Minutes(minutes, str);
            var s = seconds % 60;
            if (s > 0)
            {
                str.Append(", ");
                Seconds(s, str);
            }
        }
        else if (minutes < 60)
        {
            Minutes(minutes, str);
        }
        else if (hours < 4)
        {
            Hours(hours, str);
            var m = minutes % 60;
            if (m > 0)
            {
                str.Append(", ");
                Minutes(m, str);
            }
        }
        else
        {
            Hours(hours, str);
        }
    }

    /// <summary>
    /// Singular only for exactly 1, so 0 gives "0 seconds"; Minutes and Hours follow the same rule.
    /// </summary>
    static void Seconds(int number, StringBuilder str)
    {
        if (number == 1) { str.Append("1 second"); return; }
        str.AppendFormat("{0} seconds", number);
    }

    private static void Minutes(int number, StringBuilder str)
    {
        if (number == 1) { str.Append("1 minute"); return; }
        str.AppendFormat("{0} minutes", number);
    }

    static void Hours(int number, StringBuilder str)
    {
        if (number == 1) { str.Append("1 hour"); return; }
        str.AppendFormat("{0} hours", number);
    }

    /// <summary>
    /// Each argument is truncated to its low byte, so 256 becomes 0.
    /// </summary>
    public static Color Rgb(int r, int g, int b)
    {
        return Color.FromArgb(255, (byte)r, (byte)g, (byte)b);
    }

    /// <summary>
    /// Math.Round rounds halves to even, so 0.125 gives 12 and 0.375 gives 38.
    /// </summary>
    public static int FractionToPercent(double fraction)
    {
        return (int)Math.Round(fraction * 100);
    }

    public static double PercentToFraction(int percent)
    {
        return percent / 100d;
    }

    /// <summary>
    /// A fraction of 0 gives value1 and 1 gives value2; values outside 0..1 extrapolate.
    /// </summary>
    public static double Interpolate(double fraction, double value1, double value2)
    {
        return value1 + (fraction * (value2 - value1));
    }

    /// <summary>
    /// Channels are truncated to bytes, and alpha is always 255 whatever the inputs' alpha.
    /// </summary>
    public static Color Interpolate(double fraction, Color color1, Color color2)
    {
        return Color.FromArgb
        (
            255,
            (byte)(fraction * (color2.R - color1.R) + color1.R),
            (byte)(fraction * (color2.G - color1.G) + color1.G),
            (byte)(fraction * (color2.B - color1.B) + color1.B)
        );
    }

    /// <summary>
    /// Runs action now and appends it to the when chain, so invoking when later runs the earlier
    /// actions first. For example, NowAndWhen(a, ref w) then NowAndWhen(b, ref w) runs a and then b
    /// immediately, and a later w() runs a then b.
    /// </summary>
    public static void NowAndWhen(Action action, ref Action when)
    {
        action();
        if (when == null) { when = action; return; }
        var existingDelegate = when;
        when = delegate { existingDelegate(); action(); };
    }
}
