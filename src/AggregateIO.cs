/*
 * Describes how one kind of aggregate value is named, read and written, and gives each described
 * kind a positive numeric Id. The Id comes from the kind's position in a registration array, and
 * reading Id before that registration throws.
 */
using System;

public abstract class AggregateIO
{
    public AggregateReader Read { get; protected set; }
    public string Name { get; protected set; }
    public bool HasKeys { get; protected set; }
    public Type KeyType { get; protected set; }

    public int Id
    {
        get
        {
            if (_id > 0)
                return _id;
            else
                throw new InvalidOperationException(string.Format("AggregateIO.InitializeArray wasn't called, or the array didn't include {0}", GetType()));
        }
    }

    /// <summary>
    /// Ids are 1-based so that 0 can mean unassigned. For example, [a, null, b] gives a.Id = 1 and
    /// b.Id = 3: null slots are skipped but still use up their number. An instance that already
    /// holds an Id, from this array or another one, throws.
    /// </summary>
    public static void InitializeArray(AggregateIO[] array)
    {
        for (int index = 0; index < array.Length; index++)
        {
            int aggregateId = index + 1;
            AggregateIO aggregateIO = array[index];
            if (aggregateIO != null)
            {
                if (aggregateIO._id != 0)
                    throw new InvalidOperationException(string.Format("AggregateIO.InitializeArray called twice for Id={0}/{1}", aggregateIO._id, aggregateId));
                aggregateIO._id = aggregateId;
            }
        }
    }

    protected AggregateIO()
    { }

    int _id;
}

/// <summary>
/// Adds the typed writer delegate, which takes the value and the ObjectWriter, next to the untyped
/// reader held by the base.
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
