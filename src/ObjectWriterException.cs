/*
 * Exception for write failures whose message Util.Format builds from a format string and
 * arguments, optionally wrapping an inner exception.
 */
using System;

public class ObjectWriterException : Exception
{
    public ObjectWriterException(string message, params object[] args)
        : base(Util.Format(message, args))
    { }

    public ObjectWriterException(Exception innerException, string message, params object[] args)
        : base(Util.Format(message, args), innerException)
    { }
}
