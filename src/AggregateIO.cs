/// <summary>
/// Pairs a named read delegate with a typed write delegate for one aggregate type.
/// </summary>
public class AggregateIO<T> : AggregateIO
{
    public AggregateWriter<T> Write { get; protected set; }

    public AggregateIO(string name, AggregateReader reader, AggregateWriter<T> writer)
    {
        Name = name;
        Read = reader;
        Write = writer;
    }
}
