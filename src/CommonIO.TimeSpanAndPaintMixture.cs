/*
 * Adds ObjectWriter extension methods for TimeSpan and PaintMixture values, plus the AggregateIO
 * descriptors they hand to the writer. Both types are stored as a single long inside their
 * aggregate.
 */
using System;
using ReminderTiles;

public static partial class CommonIO
{
    public static void Write(this ObjectWriter writer, TimeSpan value)
    {
        writer.Write(value, TimeSpanIO);
    }

    public static void WriteWithKey(this ObjectWriter writer, byte key, TimeSpan value)
    {
        writer.WriteWithKey(key, value, TimeSpanIO);
    }

    public static void Write(this ObjectWriter writer, PaintMixture value)
    {
        writer.Write(value, PaintMixtureIO);
    }

    public static void WriteWithKey(this ObjectWriter writer, byte key, PaintMixture value)
    {
        writer.WriteWithKey(key, value, PaintMixtureIO);
    }

    /// <summary>
    /// Round-trips through Ticks, so the TimeSpan keeps its full precision.
    /// </summary>
    public static AggregateIO<TimeSpan> TimeSpanIO = new AggregateIO<TimeSpan>
    (
        "TimeSpan",
        delegate(ObjectReader reader)
        {
            return new TimeSpan(reader.Read<long>());
        },
        delegate(TimeSpan value, ObjectWriter writer)
        {
            writer.Write(value.Ticks);
        }
    );

    /// <summary>
    /// Packs the eight paint amounts into one long through PaintsAsInt64. FromPaints(long) unpacks
    /// them in reverse byte order and leaves the colour cache stale, so it is recomputed on first
    /// use.
    /// </summary>
    public static AggregateIO<PaintMixture> PaintMixtureIO = new AggregateIO<PaintMixture>
    (
        "PaintMixture",
        delegate (ObjectReader reader)
        {
            return PaintMixture.FromPaints(reader.Read<long>());
        },
        delegate(PaintMixture value, ObjectWriter writer)
        {
            writer.Write(value.PaintsAsInt64);
        }
    );
}
