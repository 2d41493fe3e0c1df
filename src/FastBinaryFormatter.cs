/*
 * Serializes an object graph to a compact tagged binary stream and reads it back. A stream begins
 * with a header holding the app format's name, major version and minor version, followed by one
 * root value. Every value starts with a type byte: a primitive carries its payload after that
 * byte, while an aggregate carries a two-byte header, then its member values (each preceded by a
 * key byte when the aggregate is keyed), then a 0xFF end marker. Save drives the nested Writer,
 * which hands each aggregate to its AggregateIO so the members are written back through the same
 * Writer. Load drives the nested Reader, which finds an AggregateIO by id and recurses in the same
 * way. Both classes save the current aggregate's id and keyed flag before each nested aggregate
 * and restore them after it.
 */
using System;
using System.IO;
using System.Diagnostics;

/// <summary>
/// Typed front end: it fixes the root AggregateIO at construction so callers can save a T directly,
/// and it checks that Load produced a T.
/// </summary>
public class FastBinaryFormatter<T> : FastBinaryFormatter
where T : class
{
    AggregateIO<T> _rootAggregateIO;

    public FastBinaryFormatter(ObjectFormat appFormat, AggregateIO<T> rootAggregateIO, AggregateIO[] aggregateIOs)
        : base(appFormat, aggregateIOs)
    {
        _rootAggregateIO = rootAggregateIO;
    }

    /// <summary>
    /// Hides the protected base Load. A root that is null (the Empty type code) or of another type
    /// is rejected with ObjectReaderException instead of being returned.
    /// </summary>
    public new T Load(BinaryReader reader)
    {
        object loaded = base.Load(reader);
        var root = loaded as T;
        if (root == null)
            throw new ObjectReaderException("Wrong stream format; expected {0}, got {1}", typeof(T), loaded == null ? (object)"null" : loaded.GetType());

        return root;
    }

    public void Save(T value, BinaryWriter writer)
    {
        Save(value, _rootAggregateIO, writer);
    }
}

/// <summary>
/// Base formatter holding the expected app format and the AggregateIO table that maps aggregate ids
/// to readers. Its Load and Save are protected, so only derived classes can call them.
/// </summary>
public class FastBinaryFormatter
{
    // (byte1 & Byte1_IsAggregate) signifies that the byte, and the byte following it,
    // identify an aggregate (the following byte is considered part of the aggregate id).
    public const byte Byte1_IsAggregate = 0x80;
    // Second byte in aggregate header identifies a keyed aggregate
    public const byte Byte1_AggregateHasKeys = 0x40;
    // Reserved must be 0.
    public const byte Byte1_Reserved = 0x20;
    /// <summary>
    /// Both masks select the low five bits: for a primitive that is the type code, and for an
    /// aggregate it is the high five bits of a 13-bit id.
    /// </summary>
    public const byte Byte1_TypeCodeMask = 0x1F;
    public const byte Byte1_AggregateIdMask = 0x1F;
    // Type code when Byte1_IsAggregate is false:
    //		Identifies primitive type when IsAggregate is false.
    // (byte1 & Byte1_TypeCodeMask) == 0 -> null
    public enum PrimitiveTypeCode : int
    // must be ! IsAggregate_Flag
    {
        /// <summary>
        /// A string written as null is encoded as this one-byte code and read back as null.
        /// </summary>
        Empty = 0,
        Boolean = 3,
        SByte = 5,
        Int16 = 7,
        Int32 = 9,
        Int64 = 11,
        Double = 14,
        String = 18,

        // optimizations
        ZeroInt = 29,
        ZeroDouble = 30,
        /// <summary>
        /// A double with an integral value in Int16 range is sent as two bytes and widened back to
        /// double on read.
        /// </summary>
        DoubleAsInt16 = 31,

        /// <summary>
        /// Equal to Byte1_TypeCodeMask; any code outside the listed values makes ReadPrimitive
        /// throw.
        /// </summary>
        Mask = 31,
    };
    // Type code when Byte1_IsAggregate is true:
    //		(byte1 & Byte1_TypeCodeMask) is id_hi
    // 
    //		(byte2 == EndOfAggregate) => EndOfAggregate
    // Else
    //		byte2 is id_lo - a formatter-specific id from which the formatter can derive a type
    //      			--> ((id_hi << 8) | id_lo)
    public const byte EndOfAggregateMarker = 0xFF;			// byte2 value

    public ObjectFormat AppFormat { get; private set; }
    /// <summary>
    /// Indexed by aggregate id minus one, so slot 0 serves id 1. Each non-null entry's Id must
    /// match its slot, or reading throws InvalidOperationException.
    /// </summary>
    public AggregateIO[] AggregateIOs { get; private set; }

    protected FastBinaryFormatter(ObjectFormat appFormat, AggregateIO[] aggregateIOs)
    {
        AppFormat = appFormat;
        AggregateIOs = aggregateIOs;
    }

    /// <summary>
    /// Checks the header before reading the single root value. The name must match exactly and the
    /// stream's major version may not exceed AppFormat's. Any minor version is accepted and is only
    /// recorded in the Reader's StreamFormat.
    /// </summary>
    protected object Load(BinaryReader binaryReader)
    {
        try
        {
            // Read the header
            string name = binaryReader.ReadString();
            if (name != AppFormat.Name)
                throw new ObjectReaderException(
                    "Incorrect file format: Expected \"{0}\", got \"{1}\"",
                    AppFormat.Name, name
                );

            // Read major and minor versions
            int majorVersion = binaryReader.ReadInt32();
            // Example: an app at major 1 refuses a major-2 stream, while an app at major 2 loads a
            // major-1 stream.
            if (majorVersion > AppFormat.MajorVersion)
                throw new ObjectReaderException(
                    "Incompatible stream major version {0}; expecting major version {1} or lower",
                    majorVersion, AppFormat.MajorVersion
                );
            int minorVersion = binaryReader.ReadInt32();

            // Create a Reader instance
            Reader r = new Reader(
                this,
                binaryReader,
                new ObjectFormat(name, majorVersion, minorVersion)
            );

            // Read the file and add exception info if necessary
            try
            {
                return r.Read();
            }
            catch (ObjectReaderException ex)
            {
                // Read errors are rewrapped once with "Load failed"; the outer catch then passes
                // every ObjectReaderException through unchanged.
                throw new ObjectReaderException(ex, "Load failed");
            }
        }
        catch (ObjectReaderException)
        {
            throw;
        }
        catch (IOException ex)
        {
            // IOExceptions raised while reading the header land here. A short stream surfaces as
            // ObjectReaderEndOfStreamException.
            throw IOExceptionToObjectReaderException(ex);
        }
    }

    /// <summary>
    /// Writes the header and then the root as an aggregate, with no separate type byte, matching
    /// Load, which reads the root's first byte directly.
    /// </summary>
    protected void Save<T>(T value, AggregateIO<T> rootAggregateIO, BinaryWriter binaryWriter)
    {
        try
        {
            WriteStreamHeader(binaryWriter);

            Writer w = new Writer(this, binaryWriter);

            try
            {
                w.Write(value, rootAggregateIO);
            }
            catch (ObjectWriterException ex)
            {
                throw new ObjectWriterException(ex, "Save failed");
            }
        }
        catch (IOException ex)
        {
            throw new ObjectWriterException(ex, "I/O error occurred");
        }
    }

    /// <summary>
    /// Same field order that Load reads back: the name as a BinaryWriter length-prefixed string,
    /// then the major and minor versions as four-byte Int32s.
    /// </summary>
    void WriteStreamHeader(BinaryWriter binaryWriter)
    {
        binaryWriter.Write(AppFormat.Name);
        binaryWriter.Write(AppFormat.MajorVersion);
        binaryWriter.Write(AppFormat.MinorVersion);
    }

    /// <summary>
    /// An EndOfStreamException becomes the dedicated end-of-stream subtype, so callers can tell a
    /// truncated stream from other I/O errors; any other IOException is wrapped generically.
    /// </summary>
    static ObjectReaderException IOExceptionToObjectReaderException(IOException ex)
    {
        EndOfStreamException endOfStreamEx = ex as EndOfStreamException;
        if (endOfStreamEx != null)
            return new ObjectReaderEndOfStreamException(endOfStreamEx);
        return new ObjectReaderException(ex, "I/O error occurred");
    }

    [DebuggerDisplay("{new DebuggerDisplayValue(DebugContext)}")]
    class Reader : ObjectReader
    {
        FastBinaryFormatter _formatter;
        BinaryReader _reader;
        /// <summary>
        /// One byte of lookahead inside an aggregate: the next unread byte of the current
        /// aggregate, so a 0xFF end marker is seen before the caller asks for another value.
        /// </summary>
        byte _nextByteInAggregate;

        public Reader(FastBinaryFormatter formatter, BinaryReader binaryReader, ObjectFormat streamFormat)
            : base()
        {
            _formatter = formatter;
            _reader = binaryReader;

            // Exposes both the app's expected format and the versions actually found in the stream
            // to any AggregateIO reading through this Reader.
            AppFormat = _formatter.AppFormat;
            StreamFormat = streamFormat;
        }

        /// <summary>
        /// Valid only in unkeyed contexts; members of keyed aggregates must go through ReadWithKey
        /// so their key byte is consumed first.
        /// </summary>
        public override object Read()
        {
            if (CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate has keys");

            return ReadWithoutKeyCheck();
        }

        public override object ReadWithKey(out byte key)
        {
            if (!CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate does not have keys");

            if (IsEndOfAggregate)
                throw new ObjectReaderException("The end of the aggregate was reached");

            // In a keyed aggregate the lookahead byte is the key, and the byte after it is the
            // value's type byte, which becomes the new lookahead. Example: contents 05 09 … yield
            // key 5, followed by an Int32.
            key = _nextByteInAggregate;
            _nextByteInAggregate = _reader.ReadByte();
            IsEndOfAggregate = _nextByteInAggregate == EndOfAggregateMarker;

            return ReadWithoutKeyCheck();
        }

        object ReadWithoutKeyCheck()
        {
            try
            {
                if (IsEndOfAggregate)
                    throw new ObjectReaderException("The end of the aggregate was reached");

                byte byte1;
                // Inside an aggregate the type byte was already consumed as lookahead; at top
                // level it is read here.
                if (IsInAggregate)
                    byte1 = _nextByteInAggregate;
                else
                    byte1 = _reader.ReadByte();

                object obj;
                // A set 0x80 bit marks an aggregate. Headers produced by Writer are at most 0xDF,
                // so a value's first byte never collides with the 0xFF end marker.
                if ((byte1 & Byte1_IsAggregate) != 0)
                    obj = ReadAggregate(byte1);
                else
                    obj = ReadPrimitive(byte1);


                if (IsInAggregate)
                {
                    // Refills the lookahead so IsEndOfAggregate is current before the caller's
                    // next read. After a nested aggregate, this byte is the parent's next byte,
                    // because the child's skip loop already consumed the child's 0xFF.
                    _nextByteInAggregate = _reader.ReadByte();
                    IsEndOfAggregate = _nextByteInAggregate == EndOfAggregateMarker;
                }

                return obj;
            }
            catch (IOException ex)
            {
                throw FastBinaryFormatter.IOExceptionToObjectReaderException(ex);
            }
        }

        object ReadPrimitive(byte byte1)
        {
            // Only the low five bits choose the type. SByte and Int16 payloads widen to int and
            // DoubleAsInt16 widens to double, so callers get an int, long, double, bool, string or
            // null.
            PrimitiveTypeCode typeCode = (PrimitiveTypeCode)(byte1 & (int)PrimitiveTypeCode.Mask);
            switch (typeCode)
            {
                case PrimitiveTypeCode.Empty: return null;
                case PrimitiveTypeCode.Boolean: return _reader.ReadBoolean();
                case PrimitiveTypeCode.ZeroInt: return 0;
                case PrimitiveTypeCode.SByte: return (int)_reader.ReadSByte();
                case PrimitiveTypeCode.Int16: return (int)_reader.ReadInt16();
                case PrimitiveTypeCode.Int32: return _reader.ReadInt32();
                case PrimitiveTypeCode.Int64: return _reader.ReadInt64();
                case PrimitiveTypeCode.ZeroDouble: return 0.0;
                case PrimitiveTypeCode.DoubleAsInt16: return (double)_reader.ReadInt16();
                case PrimitiveTypeCode.Double: return _reader.ReadDouble();
                case PrimitiveTypeCode.String: return _reader.ReadString();

                default:
                    throw new ObjectReaderException("Stream contained unsupported type code {0}", typeCode);

            }
        }

        /// <summary>
        /// Pushes a new aggregate context, lets the matching AggregateIO read members through this
        /// same Reader, discards whatever it left unread, then restores the caller's context.
        /// </summary>
        object ReadAggregate(byte byte1)
        {
            // Save current aggregate info
            int saveCurrentAggregateId = CurrentAggregateId;
            bool saveCurrentAggregateHasKeys = CurrentAggregateHasKeys;
            var saveKeyValuePairs = KeyValuePairs;


            CurrentAggregateHasKeys = (byte1 & Byte1_AggregateHasKeys) != 0;
            // Example: header bytes C1 2C give a keyed aggregate with id ((0xC1 & 0x1F) << 8) |
            // 0x2C = 300.
            CurrentAggregateId = ((byte1 & FastBinaryFormatter.Byte1_TypeCodeMask) << 8) | _reader.ReadByte();
            KeyValuePairs = null;

            // The first content byte becomes the lookahead; an immediate 0xFF means the aggregate
            // is empty.
            _nextByteInAggregate = _reader.ReadByte();
            IsEndOfAggregate = _nextByteInAggregate == EndOfAggregateMarker;

            // Get or generate type and create real instances of IRestorable aggregates
            object aggregate;
            int aggregateIdIndex = CurrentAggregateId - 1;
            // Ids with no registered AggregateIO (beyond the table or in a null slot) become
            // UnknownAggregate placeholders, and their contents are skipped below.
            if (aggregateIdIndex >= _formatter.AggregateIOs.Length || _formatter.AggregateIOs[aggregateIdIndex] == null)
            {
                aggregate = new UnknownAggregate(CurrentAggregateId);
            }
            else
            {
                var aggregateIO = _formatter.AggregateIOs[aggregateIdIndex];
                if (aggregateIO.Id != CurrentAggregateId)
                    throw new InvalidOperationException("AggregateIO not initialized correctly");

                aggregate = aggregateIO.Read(this);
            }

            // Ignore all contents
            while (_nextByteInAggregate != FastBinaryFormatter.EndOfAggregateMarker)
            {
                // Consumes every member the AggregateIO left unread, using the same keyed or
                // unkeyed path, until 0xFF is the lookahead. Nested aggregates are skipped through
                // ReadAggregate recursion.
                if (CurrentAggregateHasKeys)
                {
                    byte key;
                    ReadWithKey(out key);
                }
                else
                {
                    Read();
                }
            }

            // Restore aggregate info
            CurrentAggregateId = saveCurrentAggregateId;
            CurrentAggregateHasKeys = saveCurrentAggregateHasKeys;
            KeyValuePairs = saveKeyValuePairs;

            return aggregate;
        }
    }

    /// <summary>
    /// Writes values the way Reader expects them, picking the smallest encoding for ints and
    /// doubles.
    /// </summary>
    [DebuggerDisplay("{new DebuggerDisplayValue(DebugContext)}")]
    class Writer : ObjectWriter
    {
        FastBinaryFormatter _formatter;
        BinaryWriter _writer;

        public Writer(FastBinaryFormatter formatter, BinaryWriter binaryWriter)
            : base()
        {
            _formatter = formatter;
            _writer = binaryWriter;

            AppFormat = _formatter.AppFormat;
        }

        /// <summary>
        /// Each unkeyed Write refuses to run inside a keyed aggregate, and each WriteWithKey
        /// refuses the reverse, mirroring the Reader's Read/ReadWithKey pairing.
        /// </summary>
        public override void Write(bool value)
        {
            if (CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate requires keys");

            WriteWithoutKeyCheck(value);
        }

        public override void WriteWithKey(byte key, bool value)
        {
            if (!CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate does not allow keys");

            // The one-byte key goes before the value's type byte, which is where ReadWithKey takes
            // its key from the lookahead.
            _writer.Write(key);
            WriteWithoutKeyCheck(value);
        }

        public override void Write(int value)
        {
            if (CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate requires keys");

            WriteWithoutKeyCheck(value);
        }

        public override void WriteWithKey(byte key, int value)
        {
            if (!CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate does not allow keys");

            _writer.Write(key);
            WriteWithoutKeyCheck(value);
        }

        public override void Write(long value)
        {
            if (CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate requires keys");

            WriteWithoutKeyCheck(value);
        }

        public override void WriteWithKey(byte key, long value)
        {
            if (!CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate does not allow keys");

            _writer.Write(key);
            WriteWithoutKeyCheck(value);
        }

        public override void Write(double value)
        {
            if (CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate requires keys");

            WriteWithoutKeyCheck(value);
        }

        public override void WriteWithKey(byte key, double value)
        {
            if (!CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate does not allow keys");

            _writer.Write(key);
            WriteWithoutKeyCheck(value);
        }

        public override void Write(string value)
        {
            if (CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate requires keys");

            WriteWithoutKeyCheck(value);
        }

        public override void WriteWithKey(byte key, string value)
        {
            if (!CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate does not allow keys");

            _writer.Write(key);
            WriteWithoutKeyCheck(value);
        }

        public override void Write<T>(T value, AggregateIO<T> aggregateIO)
        {
            if (CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate requires keys");

            WriteWithoutKeyCheck(value, aggregateIO);
        }

        public override void WriteWithKey<T>(byte key, T value, AggregateIO<T> aggregateIO)
        {
            if (!CurrentAggregateHasKeys)
                throw new ObjectReaderException("Current aggregate does not allow keys");

            _writer.Write(key);
            WriteWithoutKeyCheck(value, aggregateIO);
        }

        void WriteWithoutKeyCheck(bool value)
        {
            // Two bytes: the type code, then BinaryWriter's one-byte bool.
            _writer.Write((byte)PrimitiveTypeCode.Boolean);
            _writer.Write(value);
        }

        void WriteWithoutKeyCheck(int value)
        {
            // Smallest fitting encoding: 0 takes one byte, 100 takes two as SByte, 200 takes three
            // as Int16, and 40000 takes five as Int32. ReadPrimitive returns an int for all four.
            if (value == 0)
                _writer.Write((byte)PrimitiveTypeCode.ZeroInt);
            else if (value >= sbyte.MinValue && value <= sbyte.MaxValue)
            {
                _writer.Write((byte)PrimitiveTypeCode.SByte);
                _writer.Write((sbyte)value);
            }
            else if (value >= short.MinValue && value <= short.MaxValue)
            {
                _writer.Write((byte)PrimitiveTypeCode.Int16);
                _writer.Write((short)value);
            }
            else
            {
                _writer.Write((byte)PrimitiveTypeCode.Int32);
                _writer.Write(value);
            }
        }

        void WriteWithoutKeyCheck(long value)
        {
            // Longs always take nine bytes, even small ones, and read back as long rather than
            // int.
            _writer.Write((byte)PrimitiveTypeCode.Int64);
            _writer.Write(value);
        }

        void WriteWithoutKeyCheck(double value)
        {
            // Integral values in Int16 range, such as 0.0, 3.0 or -1200.0, take three bytes.
            // Values such as 2.5, 1e6, NaN and the infinities fail one of the tests and take the
            // nine-byte Double form.
            if (value == Math.Floor(value) && value >= short.MinValue && value <= short.MaxValue)
            {
                _writer.Write((byte)PrimitiveTypeCode.DoubleAsInt16);
                _writer.Write((short)value);
            }
            else
            {
                _writer.Write((byte)PrimitiveTypeCode.Double);
                _writer.Write(value);
            }
        }

        void WriteWithoutKeyCheck(string value)
        {
            // Null becomes the one-byte Empty code; any other string is written in BinaryWriter's
            // length-prefixed form, which ReadString reverses.
            if (value == null)
                _writer.Write((byte)PrimitiveTypeCode.Empty);
            else
            {
                _writer.Write((byte)PrimitiveTypeCode.String);
                _writer.Write(value);
            }
        }

        /// <summary>
        /// Sequence is header, members, end marker. The aggregate's id and keyed flag are current
        /// while aggregateIO.Write runs, so its Write calls get the right key check; the parent's
        /// values are restored afterwards.
        /// </summary>
        void WriteWithoutKeyCheck<T>(T value, AggregateIO<T> aggregateIO)
        {
            // Save aggregate info.
            // NOTE: We enforce that repeated instances of objects must all use the same aggregate
            int saveCurrentAggregateId = CurrentAggregateId;
            bool saveCurrentAggregateHasKeys = CurrentAggregateHasKeys;

            // Update aggregate info
            CurrentAggregateId = aggregateIO.Id;
            CurrentAggregateHasKeys = aggregateIO.HasKeys;

            // Write the aggregate header
            WriteAggregateHeaderBytes(aggregateIO);

            // Write the aggregate
            aggregateIO.Write(value, this);

            // Write the end of aggregate marker
            _writer.Write(EndOfAggregateMarker);

            // Restore aggregate info
            CurrentAggregateId = saveCurrentAggregateId;
            CurrentAggregateHasKeys = saveCurrentAggregateHasKeys;
        }

        /// <summary>
        /// Byte 1 packs the aggregate flag, the keyed flag and bits 8–12 of Id, and byte 2 holds
        /// the low eight bits. Example: keyed id 300 gives C1 2C. Only the low 13 bits of Id
        /// survive, and Reserved stays 0.
        /// </summary>
        void WriteAggregateHeaderBytes(AggregateIO aggregateIO)
        {
            _writer.Write((byte)(
                    FastBinaryFormatter.Byte1_IsAggregate |
                    (aggregateIO.HasKeys ? FastBinaryFormatter.Byte1_AggregateHasKeys : 0) |
                    // Write highest id bits
                    ((aggregateIO.Id >> 8) & FastBinaryFormatter.Byte1_TypeCodeMask)
                ));
            _writer.Write((byte)(aggregateIO.Id & 0xFF));
        }

    }
}
