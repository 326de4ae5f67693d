// TDS 7.4 encoding helpers: a token writer for server responses and a reader for client requests.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

/// <summary>An error to report to the client as a TDS ERROR token (SQL Server message number + text).</summary>
sealed class TdsError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

/// <summary>Column encodings used in result sets.</summary>
enum Kind { I2, I4, I8, Bit, DateTime, Decimal, F4, F8, NVarChar, VarBinary }

sealed class Column(string name, Kind kind)
{
    public string Name = name;
    public Kind Kind = kind;
    public byte Scale;   // Decimal only
    public bool Max;     // NVarChar / VarBinary: (MAX), sent as PLP
}

/// <summary>Builds a response message (the token stream), later split into packets by the session.</summary>
sealed class TdsWriter
{
    // Latin1_General_CI_AS: LCID 0x0409, flags 0xD0 0x00, sort id 0x34 (code page 1252).
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly DateTime SqlEpoch = new(1900, 1, 1), SqlMin = new(1753, 1, 1), SqlMax = new(9999, 12, 31, 23, 59, 59, 997);

    readonly MemoryStream ms = new();

    public byte[] ToArray() => ms.ToArray();
    public void Append(TdsWriter other) => other.ms.WriteTo(ms);

    public void U8(int v) => ms.WriteByte((byte)v);
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); ms.Write(b); }
    public void BVarchar(string s) { if (s.Length > 255) s = s[..255]; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarchar(string s) { if (s.Length > 65535) s = s[..65535]; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token whose body is prefixed by a 2-byte length.</summary>
    void Token(byte token, Action<TdsWriter> body)
    {
        var t = new TdsWriter();
        body(t);
        U8(token);
        U16((int)t.ms.Length);
        t.ms.WriteTo(ms);
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Token(0xE3, t => { t.U8(type); t.BVarchar(newValue); t.BVarchar(oldValue); });

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Token(0xE3, t => { t.U8(type); t.U8(newValue.Length); t.Bytes(newValue); t.U8(oldValue.Length); t.Bytes(oldValue); });

    public void LoginAck() => Token(0xAD, t =>
    {
        t.U8(1);                               // interface: SQL
        t.Bytes([0x74, 0x00, 0x00, 0x04]);     // TDS 7.4
        t.BVarchar("Microsoft SQL Server");
        // The product name and version 15.0.2000 are fixed here, unlike SQL Server, which reports
        // its own build.
        t.Bytes([15, 0, 0x07, 0xD0]);          // 15.0.2000
    });

    public void Error(int number, byte severity, string message, string proc) => Token(0xAA, t =>
    {
        t.I32(number); t.U8(1); t.U8(severity);
        // The server name is fixed to "tds-stub" and the state and line number to 1, while SQL
        // Server fills in its own values.
        t.UsVarchar(message); t.BVarchar("tds-stub"); t.BVarchar(proc); t.I32(1);
    });

    public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    public void Done(byte token, int status, int curCmd, long count) { U8(token); U16(status); U16(curCmd); U64((ulong)count); }
    public void ReturnStatus(int value) { U8(0x79); I32(value); }

    /// <summary>RETURNVALUE of an int output parameter.</summary>
    public void ReturnValue(string name, int value)
    {
        U8(0xAC); U16(0); BVarchar(name); U8(0x01);   // ordinal, name, status: output parameter
        I32(0); U16(0x0001); U8(0x26); U8(4);          // user type, flags, INTN(4)
        U8(4); I32(value);
    }

    public void ColMetadata(IReadOnlyList<Column> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0);        // user type
            // Every column is announced as nullable, whatever the source column allows; SQL Server
            // sends each column's real nullability.
            U16(0x0001);   // flags: nullable
            switch (c.Kind)
            {
                case Kind.I2: U8(0x26); U8(2); break;
                case Kind.I4: U8(0x26); U8(4); break;
                case Kind.I8: U8(0x26); U8(8); break;
                case Kind.Bit: U8(0x68); U8(1); break;
                case Kind.DateTime: U8(0x6F); U8(8); break;
                // Precision is always sent as 38 with the column's scale, unlike SQL Server, which
                // sends the column's declared precision.
                case Kind.Decimal: U8(0x6A); U8(17); U8(38); U8(c.Scale); break;
                case Kind.F4: U8(0x6D); U8(4); break;
                case Kind.F8: U8(0x6D); U8(8); break;
                // A non-MAX column is always announced with 8000 bytes, not its declared length.
                case Kind.NVarChar: U8(0xE7); U16(c.Max ? 0xFFFF : 8000); Bytes(Collation); break;
                case Kind.VarBinary: U8(0xA5); U16(c.Max ? 0xFFFF : 8000); break;
            }
            BVarchar(c.Name);
        }
    }

    public void Row(IReadOnlyList<Column> cols, object?[] values)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i];
            object? v = values[i];
            bool isNull = v is null or DBNull;
            switch (c.Kind)
            {
                case Kind.I2: if (isNull) U8(0); else { U8(2); U16((short)Convert.ToInt16(v, CultureInfo.InvariantCulture)); } break;
                case Kind.I4: if (isNull) U8(0); else { U8(4); I32(Convert.ToInt32(v, CultureInfo.InvariantCulture)); } break;
                case Kind.I8: if (isNull) U8(0); else { U8(8); U64((ulong)Convert.ToInt64(v, CultureInfo.InvariantCulture)); } break;
                case Kind.Bit: if (isNull) U8(0); else { U8(1); U8((bool)v! ? 1 : 0); } break;
                case Kind.F4: if (isNull) U8(0); else { U8(4); I32(BitConverter.SingleToInt32Bits((float)v!)); } break;
                case Kind.F8: if (isNull) U8(0); else { U8(8); U64((ulong)BitConverter.DoubleToInt64Bits((double)v!)); } break;
                case Kind.DateTime:
                    if (isNull) { U8(0); break; }
                    var dt = (DateTime)v!;   // clamped to DATETIME's range (PostgreSQL's ±infinity included)
                    dt = dt < SqlMin ? SqlMin : dt > SqlMax ? SqlMax : dt;
                    long days = (long)Math.Floor((dt - SqlEpoch).TotalDays);
                    long ticks300 = (long)Math.Round((dt - SqlEpoch.AddDays(days)).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks300 >= 300L * 86400) { days++; ticks300 = 0; }
                    U8(8); I32((int)days); I32((int)(uint)ticks300);
                    break;
                case Kind.Decimal:
                    if (isNull) { U8(0); break; }
                    var d = (decimal)v!;
                    var bits = decimal.GetBits(d);
                    int scale = (bits[3] >> 16) & 0xFF;
                    var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                    if (scale < c.Scale) mag *= BigInteger.Pow(10, c.Scale - scale);
                    else if (scale > c.Scale) mag = BigInteger.Divide(mag + BigInteger.Pow(10, scale - c.Scale) / 2, BigInteger.Pow(10, scale - c.Scale));
                    var raw = new byte[16];
                    mag.TryWriteBytes(raw, out _, isUnsigned: true);
                    U8(17); U8(d < 0 ? 0 : 1); Bytes(raw);
                    break;
                case Kind.NVarChar:
                case Kind.VarBinary:
                    byte[]? data = isNull ? null : c.Kind == Kind.NVarChar ? Encoding.Unicode.GetBytes((string)v!) : (byte[])v!;
                    if (!c.Max) { if (data is null) U16(0xFFFF); else { U16(data.Length); Bytes(data); } }
                    else if (data is null) U64(ulong.MaxValue);
                    else
                    {
                        U64((ulong)data.Length);
                        if (data.Length > 0) { I32(data.Length); Bytes(data); }
                        I32(0);   // PLP terminator
                    }
                    break;
            }
        }
    }
}

/// <summary>Sequential reader over a request message (RPC parameters, LOGIN7 fields, headers).</summary>
sealed class TdsReader(byte[] data)
{
    public int Pos;
    public bool End => Pos >= data.Length;
    public byte U8() => data[Pos++];
    public ReadOnlySpan<byte> Take(int n) { var s = data.AsSpan(Pos, n); Pos += n; return s; }
    public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    public int I32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    public ulong U64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
    public string Utf16(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public string Rest() => Encoding.Unicode.GetString(Take(data.Length - Pos));

    /// <summary>ALL_HEADERS (transaction descriptor etc.) precede every batch, RPC and TM request; ignored.</summary>
    public void SkipAllHeaders() { int start = Pos; int total = I32(); Pos = start + total; }

    /// <summary>Reads one TYPE_INFO + value as sent in RPC parameters; returns DBNull.Value for NULL.</summary>
    public object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:   // INTN BITN FLTN MONEYN DATETIMN GUID
            {
                U8();   // max length
                int n = U8();
                if (n == 0) return DBNull.Value;
                var b = Take(n);
                return type switch
                {
                    0x26 => n switch { 1 => (object)(int)b[0], 2 => (int)BinaryPrimitives.ReadInt16LittleEndian(b), 4 => BinaryPrimitives.ReadInt32LittleEndian(b), _ => BinaryPrimitives.ReadInt64LittleEndian(b) },
                    0x68 => b[0] != 0,
                    0x6D => n == 4 ? (double)BinaryPrimitives.ReadSingleLittleEndian(b) : BinaryPrimitives.ReadDoubleLittleEndian(b),
                    0x6E => n == 4 ? BinaryPrimitives.ReadInt32LittleEndian(b) / 10000m
                                   : (((long)BinaryPrimitives.ReadInt32LittleEndian(b) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(b[4..])) / 10000m,
                    0x6F => n == 4 ? new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(b)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(b[2..]))
                                   : new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(b))
                                         .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(b[4..]) * (double)TimeSpan.TicksPerSecond / 300)),
                    _ => new Guid(b),
                };
            }
            case 0x6A: case 0x6C:   // DECIMALN NUMERICN
            {
                U8(); U8();   // max length, precision
                byte scale = U8();
                int n = U8();
                if (n == 0) return DBNull.Value;
                bool positive = U8() == 1;
                Span<byte> mag = stackalloc byte[16];
                Take(n - 1).CopyTo(mag);
                // Values wider than 96 bits are refused with error 8115, though SQL Server accepts
                // numerics up to 38 digits.
                if (BinaryPrimitives.ReadInt32LittleEndian(mag[12..]) != 0) throw new TdsError(8115, "Arithmetic overflow converting a numeric parameter.");
                return new decimal(BinaryPrimitives.ReadInt32LittleEndian(mag), BinaryPrimitives.ReadInt32LittleEndian(mag[4..]),
                                   BinaryPrimitives.ReadInt32LittleEndian(mag[8..]), !positive, scale);
            }
            case 0x28:   // DATEN
            {
                int n = U8();
                return n == 0 ? DBNull.Value : Date(Take(3));
            }
            case 0x29: case 0x2A: case 0x2B:   // TIMEN DATETIME2N DATETIMEOFFSETN
            {
                byte scale = U8();
                int n = U8();
                if (n == 0) return DBNull.Value;
                int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                Span<byte> tb = stackalloc byte[8];
                Take(tlen).CopyTo(tb);
                var time = new TimeSpan((long)BinaryPrimitives.ReadUInt64LittleEndian(tb) * (long)Math.Pow(10, 7 - scale));
                if (type == 0x29) return time;
                var dt = Date(Take(3)) + time;
                if (type == 0x2A) return dt;
                var offset = TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(Take(2)));
                return new DateTimeOffset(dt + offset, offset);
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:   // (N)VARCHAR (N)CHAR VARBINARY BINARY
            {
                int max = U16();
                if (type is not (0xA5 or 0xAD)) Take(5);   // collation
                byte[]? b;
                if (max == 0xFFFF) b = Plp();
                else { int n = U16(); b = n == 0xFFFF ? null : Take(n).ToArray(); }
                return Decode(type, b);
            }
            case 0x63: case 0x23: case 0x22:   // NTEXT TEXT IMAGE
            {
                I32();
                if (type != 0x22) Take(5);
                int n = I32();
                return Decode(type, n < 0 ? null : Take(n).ToArray());
            }
            default:
                // Types outside this switch, such as XML, SQL_VARIANT or table-valued parameters,
                // give error 50000 here; SQL Server accepts them.
                throw new TdsError(50000, $"tds-stub: unsupported parameter type 0x{type:X2}.");
        }
    }

    static DateTime Date(ReadOnlySpan<byte> b) => DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);

    /// <summary>
    /// Non-Unicode text is decoded as Latin-1 whatever collation the client sent, while SQL Server
    /// uses the collation's code page.
    /// </summary>
    static object Decode(byte type, byte[]? b) => b is null ? DBNull.Value : type switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(b),
        0xA7 or 0xAF or 0x23 => Encoding.Latin1.GetString(b),
        _ => b,
    };

    byte[]? Plp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Take(n));
        return ms.ToArray();
    }
}
