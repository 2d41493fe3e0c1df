/*
 * Wraps an EndOfStreamException as an ObjectReaderException that reuses its message, giving
 * truncated streams their own catchable type.
 */
using System.IO;

public class ObjectReaderEndOfStreamException : ObjectReaderException
{
    public ObjectReaderEndOfStreamException(EndOfStreamException innerException)
        : base(innerException, innerException.Message)
    {
    }
}
