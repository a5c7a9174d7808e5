// Part of the stand-in for SQL Server (stubs/SqlServer): not a database of its own.
// The TDS data types (MS-TDS 2.2.5.4): reading a TYPE_INFO and its values as the client sends them,
// and writing the types of the result sets and output parameters that the stand-in sends back.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// One TDS TYPE_INFO: the type token, its maximum length, precision, scale and collation.
    /// </summary>
    internal sealed class TdsType
    {
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimeN = 0x6F, DecimalN = 0x6A;
        public const byte NVarChar = 0xE7, BigVarChar = 0xA7, BigVarBinary = 0xA5;
        public const int MaxMarker = 0xFFFF;
        private const ulong PlpNull = ulong.MaxValue;
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        /// <summary>SQL_Latin1_General_CP1_CI_AS, the collation the stand-in reports.</summary>
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public byte Code;
        public int MaxLength;
        public byte Precision;
        public byte Scale;
        public byte[] Collation;

        /// <summary>
        /// True for varchar(max), nvarchar(max) and varbinary(max), whose values travel in chunks.
        /// </summary>
        public bool IsPlp
        {
            get { return IsUShortLength(Code) && MaxLength == MaxMarker; }
        }

        private static bool IsUShortLength(byte code)
        {
            return code == 0xA5 || code == 0xA7 || code == 0xAD || code == 0xAF || code == 0xE7 || code == 0xEF;
        }

        private static bool IsLongLength(byte code)
        {
            return code == 0x22 || code == 0x23 || code == 0x63;
        }

        private static bool HasCollation(byte code)
        {
            return code == 0xA7 || code == 0xAF || code == 0xE7 || code == 0xEF || code == 0x23 || code == 0x63;
        }

        private static bool IsUnicode(byte code)
        {
            return code == 0xE7 || code == 0xEF || code == 0x63;
        }

        /// <summary>
        /// The length of a fixed-length type, or -1 for a type whose values carry their length.
        /// </summary>
        private static int FixedLength(byte code)
        {
            switch (code)
            {
                case 0x1F: return 0;
                case 0x30: case 0x32: return 1;
                case 0x34: return 2;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: return 4;
                case 0x3C: case 0x3D: case 0x3E: case 0x7F: return 8;
                default: return -1;
            }
        }

        /// <summary>
        /// Reads a TYPE_INFO. A bulk-load column of text, ntext or image also names its table.
        /// </summary>
        public static TdsType Read(BinaryReader r, bool withTableName = false)
        {
            TdsType t = new TdsType { Code = r.ReadByte() };
            if (FixedLength(t.Code) >= 0)
            {
                t.MaxLength = FixedLength(t.Code);
            }
            else if (IsUShortLength(t.Code))
            {
                t.MaxLength = r.ReadUInt16();
            }
            else if (IsLongLength(t.Code))
            {
                t.MaxLength = r.ReadInt32();
            }
            else if (t.Code == 0x29 || t.Code == 0x2A || t.Code == 0x2B)
            {
                t.Scale = r.ReadByte();
            }
            else if (t.Code != 0x28)
            {
                t.MaxLength = r.ReadByte();
                if (t.Code == DecimalN || t.Code == 0x6C || t.Code == 0x37 || t.Code == 0x3F)
                {
                    t.Precision = r.ReadByte();
                    t.Scale = r.ReadByte();
                }
            }
            if (HasCollation(t.Code))
            {
                t.Collation = r.ReadBytes(5);
            }
            if (withTableName && IsLongLength(t.Code))
            {
                int parts = r.ReadByte();
                for (int i = 0; i < parts; i++)
                {
                    r.ReadBytes(r.ReadUInt16() * 2);
                }
            }
            return t;
        }

        /// <summary>
        /// Writes this TYPE_INFO.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            w.Write(Code);
            if (FixedLength(Code) >= 0)
            {
                return;
            }
            if (IsUShortLength(Code))
            {
                w.Write((ushort)MaxLength);
            }
            else if (IsLongLength(Code))
            {
                w.Write(MaxLength);
            }
            else if (Code == 0x29 || Code == 0x2A || Code == 0x2B)
            {
                w.Write(Scale);
            }
            else if (Code != 0x28)
            {
                w.Write((byte)MaxLength);
                if (Code == DecimalN || Code == 0x6C || Code == 0x37 || Code == 0x3F)
                {
                    w.Write(Precision);
                    w.Write(Scale);
                }
            }
            if (HasCollation(Code))
            {
                w.Write(Collation ?? DefaultCollation);
            }
        }

        /// <summary>
        /// Reads one value of this type: a CLR value, or DBNull for NULL.
        /// </summary>
        public object ReadValue(BinaryReader r)
        {
            byte[] data;
            if (FixedLength(Code) >= 0)
            {
                data = r.ReadBytes(FixedLength(Code));
                if (Code == 0x1F)
                {
                    return DBNull.Value;
                }
            }
            else if (IsPlp)
            {
                ulong total = r.ReadUInt64();
                if (total == PlpNull)
                {
                    return DBNull.Value;
                }
                using (MemoryStream chunks = new MemoryStream())
                {
                    for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
                    {
                        chunks.Write(r.ReadBytes((int)chunk));
                    }
                    data = chunks.ToArray();
                }
            }
            else if (IsUShortLength(Code))
            {
                ushort length = r.ReadUInt16();
                if (length == 0xFFFF)
                {
                    return DBNull.Value;
                }
                data = r.ReadBytes(length);
            }
            else if (IsLongLength(Code))
            {
                int length = r.ReadInt32();
                if (length == -1)
                {
                    return DBNull.Value;
                }
                data = r.ReadBytes(length);
            }
            else
            {
                int length = r.ReadByte();
                if (length == 0)
                {
                    return DBNull.Value;
                }
                data = r.ReadBytes(length);
            }
            return Decode(data);
        }

        private object Decode(byte[] data)
        {
            if (HasCollation(Code))
            {
                // Non-Unicode text is always read as Latin-1, whatever code page the client's
                // collation names, whereas SQL Server decodes it by that collation.
                return IsUnicode(Code) ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            switch (Code)
            {
                case 0x32:
                case BitN:
                    return data[0] != 0;
                case 0x30:
                case 0x34:
                case 0x38:
                case 0x7F:
                case IntN:
                    return data.Length == 1 ? data[0] : data.Length == 2 ? BitConverter.ToInt16(data) : data.Length == 4 ? BitConverter.ToInt32(data) : (object)BitConverter.ToInt64(data);
                case 0x3B:
                case 0x3E:
                case FltN:
                    return data.Length == 4 ? (double)BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
                case 0x3C:
                case 0x7A:
                case 0x6E:
                    long money = data.Length == 4 ? BitConverter.ToInt32(data) : ((long)BitConverter.ToInt32(data, 0) << 32) | BitConverter.ToUInt32(data, 4);
                    return money / 10000m;
                case 0x3A:
                case 0x3D:
                case DateTimeN:
                    if (data.Length == 4)
                    {
                        return SqlEpoch.AddDays(BitConverter.ToUInt16(data, 0)).AddMinutes(BitConverter.ToUInt16(data, 2));
                    }
                    return SqlEpoch.AddDays(BitConverter.ToInt32(data, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) * 10 / 3.0));
                case DecimalN:
                case 0x6C:
                case 0x37:
                case 0x3F:
                    decimal magnitude = (decimal)new BigInteger(data.AsSpan(1), isUnsigned: true);
                    decimal number = magnitude / (decimal)BigInteger.Pow(10, Scale);
                    return data[0] == 1 ? number : -number;
                case 0x24:
                    return new Guid(data).ToString();
                case 0x28:
                    return new DateTime(1, 1, 1).AddDays(data[0] | data[1] << 8 | data[2] << 16);
                case 0x2A:
                    byte[] time = new byte[8];
                    Array.Copy(data, time, data.Length - 3);
                    int days = data[^3] | data[^2] << 8 | data[^1] << 16;
                    long ticks = BitConverter.ToInt64(time) * (long)Math.Pow(10, 7 - Scale);
                    return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                default:
                    // Any other type code, including time and datetimeoffset, which Read accepts,
                    // comes back as its raw bytes, whereas SQL Server converts the value to its
                    // type.
                    return data;
            }
        }

        /// <summary>
        /// The type a result column of this CLR type is sent as.
        /// </summary>
        public static TdsType ForClr(Type clr, int scale)
        {
            // Only a few wire types are sent: sbyte to int go out as a 4-byte int, uint and the
            // 8-byte integers as an 8-byte int, single and double as 8-byte float, each DateTime
            // as datetime, each decimal with precision 38 and scale at most 28, and any other CLR
            // type as nvarchar(max), whereas SQL Server sends each column's declared type.
            if (clr == typeof(bool))
            {
                return new TdsType { Code = BitN, MaxLength = 1 };
            }
            if (clr == typeof(sbyte) || clr == typeof(byte) || clr == typeof(short) || clr == typeof(ushort) || clr == typeof(int))
            {
                return new TdsType { Code = IntN, MaxLength = 4 };
            }
            if (clr == typeof(uint) || clr == typeof(long) || clr == typeof(ulong))
            {
                return new TdsType { Code = IntN, MaxLength = 8 };
            }
            if (clr == typeof(float) || clr == typeof(double))
            {
                return new TdsType { Code = FltN, MaxLength = 8 };
            }
            if (clr == typeof(decimal))
            {
                return new TdsType { Code = DecimalN, MaxLength = 17, Precision = 38, Scale = (byte)Math.Min(scale, 28) };
            }
            if (clr == typeof(DateTime))
            {
                return new TdsType { Code = DateTimeN, MaxLength = 8 };
            }
            if (clr == typeof(byte[]))
            {
                return new TdsType { Code = BigVarBinary, MaxLength = MaxMarker };
            }
            return new TdsType { Code = NVarChar, MaxLength = MaxMarker, Collation = DefaultCollation };
        }

        /// <summary>
        /// Writes one value of this type, converting it from whatever MariaDB handed back.
        /// </summary>
        public void WriteValue(BinaryWriter w, object value)
        {
            bool isNull = value == null || value is DBNull;
            if (HasCollation(Code) || Code == BigVarBinary || Code == 0xAD)
            {
                byte[] data = isNull ? null : value is byte[] bytes && !HasCollation(Code) ? bytes : Text(value);
                if (IsPlp)
                {
                    if (data == null)
                    {
                        w.Write(PlpNull);
                        return;
                    }
                    w.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        w.Write((uint)data.Length);
                        w.Write(data);
                    }
                    w.Write(0u);
                    return;
                }
                if (data == null)
                {
                    w.Write((ushort)0xFFFF);
                    return;
                }
                int length = Math.Min(data.Length, MaxLength);
                w.Write((ushort)length);
                w.Write(data, 0, length);
                return;
            }
            if (isNull)
            {
                w.Write((byte)0);
                return;
            }
            switch (Code)
            {
                case BitN:
                    w.Write((byte)1);
                    w.Write(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0);
                    return;
                case IntN:
                    w.Write((byte)MaxLength);
                    if (MaxLength == 1) w.Write(Convert.ToByte(value, CultureInfo.InvariantCulture));
                    else if (MaxLength == 2) w.Write(Convert.ToInt16(value, CultureInfo.InvariantCulture));
                    else if (MaxLength == 4) w.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    else w.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return;
                case FltN:
                    w.Write((byte)MaxLength);
                    if (MaxLength == 4) w.Write(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                    else w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    return;
                case DateTimeN:
                    DateTime when = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((int)(when.Date - SqlEpoch).TotalDays);
                    w.Write((uint)Math.Round(when.TimeOfDay.TotalMilliseconds * 0.3));
                    return;
                case DecimalN:
                case 0x6C:
                    decimal number = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), Scale);
                    BigInteger scaled = new BigInteger(Math.Abs(number) * (decimal)BigInteger.Pow(10, Scale));
                    byte[] magnitude = new byte[MaxLength - 1];
                    scaled.TryWriteBytes(magnitude, out _, isUnsigned: true);
                    w.Write((byte)MaxLength);
                    w.Write(number >= 0 ? (byte)1 : (byte)0);
                    w.Write(magnitude);
                    return;
                default:
                    // An output parameter of a type with no case here, such as date or
                    // uniqueidentifier, ends in this exception, which Run logs before closing the
                    // connection, whereas SQL Server returns the value.
                    throw new NotSupportedException("The stand-in does not send TDS type 0x" + Code.ToString("X2"));
            }
        }

        private byte[] Text(object value)
        {
            string text = value is DateTime when ? when.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                : value is byte[] bytes ? Encoding.UTF8.GetString(bytes)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            // Non-Unicode text is always written as Latin-1, whereas SQL Server encodes it by the
            // column's collation.
            return HasCollation(Code) && !IsUnicode(Code) ? Encoding.Latin1.GetBytes(text) : HasCollation(Code) ? Encoding.Unicode.GetBytes(text) : Encoding.UTF8.GetBytes(text);
        }
    }
}
