/*
 * Base for readers that pull values off a stream one at a time, with typed helpers that cast each
 * value and turn a failed cast into ObjectReaderException. A keyed aggregate is read to its end
 * into a byte-keyed dictionary on the first Get, and later Get calls look values up in that
 * dictionary. Position is reported by CurrentAggregateId, where 0 means no aggregate is open.
 */
using System;
using System.Collections.Generic;

public abstract class ObjectReader
{
    public abstract object Read();

    public abstract object ReadWithKey(out byte key);

    /// <summary>
    /// value is declared outside the try so the catch can report what was actually read.
    /// </summary>
    public T Read<T>()
    {
        object value = null;
        try
        {
            value = Read();
            return (T)value;
        }
        catch (InvalidCastException) { throw HandleInvalidCastException(value, typeof(T)); }
    }

    /// <summary>
    /// Consumes key/value pairs until a subclass sets IsEndOfAggregate. The result stays cached in
    /// KeyValuePairs until that property is set back to null, so later calls return the same
    /// dictionary. When a key repeats, its last value wins.
    /// </summary>
    public Dictionary<byte, object> GetKeyValuePairs()
    {
        if (KeyValuePairs == null)
        {
            KeyValuePairs = new Dictionary<byte, object>();
            byte key;
            while (!IsEndOfAggregate)
            {
                var value = ReadWithKey(out key);
                KeyValuePairs[key] = value;
            }
        }
        return KeyValuePairs;
    }

    public T Get<T>(byte key)
    {
        GetKeyValuePairs();
        object value = null;
        try
        {
            value = KeyValuePairs[key];
            return (T)value;
        }
        catch (KeyNotFoundException) { throw new ObjectReaderException("Key {0} not found in aggregate {1}", key, CurrentAggregateId); }
        catch (InvalidCastException) { throw HandleInvalidCastException(value, typeof(T)); }
    }

    /// <summary>
    /// A missing key yields defaultValue, but a key that is present with the wrong type still
    /// throws.
    /// </summary>
    public T Get<T>(byte key, T defaultValue)
    {
        GetKeyValuePairs();
        object value;
        if (!KeyValuePairs.TryGetValue(key, out value)) { return defaultValue; }
        try
        {
            return (T)value;
        }
        catch (InvalidCastException) { throw HandleInvalidCastException(value, typeof(T)); }
    }

    /// <summary>
    /// An UnknownAggregate gets a message naming its aggregate Id instead of its CLR type.
    /// </summary>
    ObjectReaderException HandleInvalidCastException(object value, Type type)
    {
        if (value is UnknownAggregate)
        {
            return new ObjectReaderException(
                "Expected type {0}, but stream contained an unknown aggregate (ID={1})",
                type, ((UnknownAggregate)value).Id
            );
        }
        return new ObjectReaderException(
            "Expected type {0}, but stream contained {1}",
            type, value.GetType()
        );
    }

    public ObjectFormat AppFormat { get; protected set; }

    public ObjectFormat StreamFormat { get; protected set; }

    /// <summary>
    /// Aggregate ids start at 1, so 0 means the reader is at top level.
    /// </summary>
    public bool IsInAggregate { get { return CurrentAggregateId > 0; } }

    public int CurrentAggregateId { get; protected set; }

    public bool CurrentAggregateHasKeys { get; protected set; }

    public bool IsEndOfAggregate { get; protected set; }

    public Dictionary<byte, object> KeyValuePairs { get; protected set; }
}
