// Part of the SQL Server stand-in (see Program.cs): SQL Server can't be had here.
using System.Text;

namespace SqlServer
{
    /// <summary>Reads the parameters of an RPC request: name, status, TYPE_INFO and value.</summary>
    public class TdsReader
    {
        readonly byte[] data;
        int position;

        public TdsReader(byte[] data, int position)
        {
            this.data = data;
            this.position = position;
        }

        public bool More => position < data.Length;
        public bool AtBatchEnd => data[position] == 0x80 || data[position] == 0xFF;

        public byte Byte() => data[position++];
        public ushort UShort() { position += 2; return BitConverter.ToUInt16(data, position - 2); }
        byte[] Take(int count) { position += count; return data[(position - count)..position]; }
        public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

        public (string Name, object Value) Parameter()
        {
            string name = Unicode(Byte());
            Byte();
            byte type = Byte();
            switch (type)
            {
                case 0x30: return (name, (long)Byte());
                case 0x32: return (name, (long)Byte());
                case 0x34: return (name, (long)BitConverter.ToInt16(Take(2)));
                case 0x38: return (name, (long)BitConverter.ToInt32(Take(4)));
                case 0x7F: return (name, BitConverter.ToInt64(Take(8)));
                case 0x3E: return (name, BitConverter.ToDouble(Take(8)));
                case 0x26: // INTN, BITN
                case 0x68:
                    {
                        Byte();
                        byte length = Byte();
                        byte[] bytes = Take(length);
                        return (name, length == 0 ? null : length == 1 ? bytes[0] : length == 2 ? BitConverter.ToInt16(bytes) : length == 4 ? BitConverter.ToInt32(bytes) : (object)BitConverter.ToInt64(bytes));
                    }
                case 0x6D: // FLTN
                    {
                        Byte();
                        byte length = Byte();
                        byte[] bytes = Take(length);
                        return (name, length == 0 ? null : length == 4 ? BitConverter.ToSingle(bytes) : (object)BitConverter.ToDouble(bytes));
                    }
                case 0x6A: // DECIMALN, NUMERICN
                case 0x6C:
                    {
                        Byte();
                        Byte();
                        byte scale = Byte();
                        byte length = Byte();
                        if (length == 0)
                            return (name, null);
                        bool positive = Byte() == 1;
                        byte[] magnitude = Take(length - 1).Concat(new byte[16 - (length - 1)]).ToArray();
                        var value = new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                        // Decimal and numeric parameters become double, so digits beyond double
                        // precision are lost, unlike SQL Server, which keeps the exact decimal
                        // value.
                        return (name, (double)value);
                    }
                case 0x24: // GUID
                    {
                        Byte();
                        byte length = Byte();
                        return (name, length == 0 ? null : new Guid(Take(16)).ToString());
                    }
                case 0x6F: // DATETIMN
                    {
                        Byte();
                        byte length = Byte();
                        if (length == 0)
                            return (name, null);
                        // A datetime parameter reaches SQLite as text with milliseconds, and a
                        // GUID as its string, where SQL Server keeps datetime and uniqueidentifier
                        // values.
                        var date = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(Take(4))).AddMilliseconds(BitConverter.ToUInt32(Take(4)) * 10 / 3.0);
                        return (name, date.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                case 0xE7: // NVARCHAR, NCHAR, VARCHAR, CHAR, VARBINARY, BINARY
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    {
                        ushort max = UShort();
                        if (type != 0xA5 && type != 0xAD)
                            Take(5);
                        byte[] bytes = max == 0xFFFF ? Plp() : Sized();
                        if (bytes == null)
                            return (name, null);
                        return (name, type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : type == 0xA7 || type == 0xAF ? Encoding.Latin1.GetString(bytes) : (object)bytes);
                    }
                default:
                    // Types not listed, such as date, time, datetime2 or money, end in this error,
                    // while SQL Server accepts them.
                    throw new FormatException("Desteklenmeyen parametre türü: 0x" + type.ToString("X2"));
            }
        }

        byte[] Sized()
        {
            ushort length = UShort();
            return length == 0xFFFF ? null : Take(length);
        }

        byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(Take(8));
            if (total == ulong.MaxValue)
                return null;
            var bytes = new MemoryStream();
            for (int chunk = BitConverter.ToInt32(Take(4)); chunk > 0; chunk = BitConverter.ToInt32(Take(4)))
                bytes.Write(Take(chunk));
            return bytes.ToArray();
        }
    }
}
