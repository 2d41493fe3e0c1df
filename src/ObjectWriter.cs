/// <summary>
/// Abstract sink for serialized values. Each primitive, and each aggregate through its AggregateIO,
/// can be written bare or tagged with a one-byte key. Subclasses record the open aggregate in
/// CurrentAggregateId, where 0 means none is open.
/// </summary>
public abstract class ObjectWriter
{
    public ObjectFormat AppFormat { get; protected set; }

    public abstract void Write(bool value);

    public abstract void WriteWithKey(byte key, bool value);

    public abstract void Write(int value);

    public abstract void WriteWithKey(byte key, int value);

    public abstract void Write(long value);

    public abstract void WriteWithKey(byte key, long value);

    public abstract void Write(double value);

    public abstract void WriteWithKey(byte key, double value);

    public abstract void Write(string value);

    public abstract void WriteWithKey(byte key, string value);

    public abstract void Write<T>(T value, AggregateIO<T> aggregateIO);

    public abstract void WriteWithKey<T>(byte key, T value, AggregateIO<T> aggregateIO);

    public bool IsInAggregate { get { return CurrentAggregateId > 0; } }

    public int CurrentAggregateId { get; protected set; }

    public bool CurrentAggregateHasKeys { get; protected set; }
}
