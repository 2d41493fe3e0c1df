/*
 * Builds an AggregateIO marked as keyed, recording the key type it uses.
 */
using System;

public class AggregateIOWithKeys<T> : AggregateIO<T>
{
    public AggregateIOWithKeys(string name, Type keyType, AggregateReader reader, AggregateWriter<T> writer)
        : base(name, reader, writer)
    {
        this.HasKeys = true;
        this.KeyType = keyType;
    }
}
