/*
 * Extension methods let an ObjectWriter write Point and Color values. Each type has a shared
 * AggregateIO descriptor that pairs a type name with a reader lambda and a writer lambda. The two
 * delegates give the shapes of those lambdas.
 */
using System.Windows;
using System.Windows.Media;

public delegate object AggregateReader(ObjectReader reader);
public delegate void AggregateWriter<T>(T value, ObjectWriter writer);

public static partial class CommonIO {
  public static void Write(this ObjectWriter writer, Point value) {
    writer.Write(value, PointIO);
  }
  public static void WriteWithKey(this ObjectWriter writer, byte key, Point value) {
    writer.WriteWithKey(key, value, PointIO);
  }
  public static void Write(this ObjectWriter writer, Color value) {
    writer.Write(value, ColorIO);
  }
  public static void WriteWithKey(this ObjectWriter writer, byte key, Color value) {
    writer.WriteWithKey(key, value, ColorIO);
  }

  public static AggregateIO<Point> PointIO = new AggregateIO<Point>(
      "Point",
      reader => {
        // C# evaluates arguments left to right, so the first double read becomes X, which matches
        // the X-then-Y order the writer uses.
        return new Point(reader.Read<double>(), reader.Read<double>());
      },
      (value, writer) => {
        writer.Write(value.X);
        writer.Write(value.Y);
      });

  public static AggregateIO<Color> ColorIO = new AggregateIO<Color>(
      "Color",
      reader => {
        // The whole color travels as one int, and the four shifted-out bytes go to FromArgb as
        // alpha, red, green and blue.
        int argb = reader.Read<int>();
        return Color.FromArgb(
            Util.ShiftOutByte(ref argb),
            Util.ShiftOutByte(ref argb),
            Util.ShiftOutByte(ref argb),
            Util.ShiftOutByte(ref argb));
      },
      (value, writer) => {
        // Bytes are shifted in as B, G, R, A. This order and the reader's shift-out order must be
        // changed together, or colors will not round-trip.
        int argb = 0;
        Util.ShiftInByte(ref argb, value.B);
        Util.ShiftInByte(ref argb, value.G);
        Util.ShiftInByte(ref argb, value.R);
        Util.ShiftInByte(ref argb, value.A);
        writer.Write(argb);
      });
}
