/*
 * An exception whose message Util.Format builds from a message and its arguments, optionally
 * wrapping an inner exception.
 */
using System;

public class ObjectReaderException : Exception
{
    public ObjectReaderException(string message, params object[] args)
        : base(Util.Format(message, args))
    { }

    public ObjectReaderException(Exception innerException, string message, params object[] args)
        : base(Util.Format(message, args), innerException)
    { }
}
