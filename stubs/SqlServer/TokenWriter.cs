// Part of the SQL Server stand-in (see Program.cs): SQL Server can't be had here.
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>Writes the tokens of a TDS answer, little-endian as TDS sends them.</summary>
    public class TokenWriter
    {
        /// <summary>Latin1_General_CI_AS.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        const byte IntN = 0x26, FloatN = 0x6D, NVarChar = 0xE7, VarBinary = 0xA5;

        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter writer;

        public TokenWriter() { writer = new BinaryWriter(buffer); }

        public byte[] ToArray() => buffer.ToArray();
        public void Byte(byte value) => writer.Write(value);
        public void UShort(ushort value) => writer.Write(value);
        public void Int(int value) => writer.Write(value);
        public void Bytes(byte[] value) => writer.Write(value);
        public void BigEndian(ushort value) { writer.Write((byte)(value >> 8)); writer.Write((byte)value); }

        public static byte[] BVarChar(string text)
        {
            byte[] chars = Encoding.Unicode.GetBytes(text);
            return new[] { (byte)text.Length }.Concat(chars).ToArray();
        }

        public static byte[] BVarByte(byte[] value) => new[] { (byte)value.Length }.Concat(value).ToArray();

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort((ushort)(1 + newValue.Length + oldValue.Length));
            Byte(type);
            Bytes(newValue);
            Bytes(oldValue);
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            writer.Write(rows);
        }

        public void Error(string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            byte[] server = BVarChar("SqlServer"), procedure = BVarChar("");
            Byte(0xAA);
            UShort((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + procedure.Length + 4));
            Int(50000);
            Byte(1);
            Byte(16);
            UShort((ushort)message.Length);
            Bytes(text);
            Bytes(server);
            Bytes(procedure);
            Int(1);
        }

        /// <summary>COLMETADATA and the rows, each column typed from its values, else its declared type.</summary>
        public void ResultSet(SqliteDataReader reader, List<object[]> rows)
        {
            // Each column goes out as intn, floatn, nvarchar(max) or varbinary(max), is flagged
            // nullable, and is typed from the values returned. SQL Server sends each column's
            // declared type, length and nullability, so a bounded nvarchar column that arrives as
            // nvarchar(max) here arrives bounded from SQL Server.
            var types = new byte[reader.FieldCount];
            var sizes = new byte[reader.FieldCount];
            Byte(0x81);
            UShort((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var values = rows.Select(r => r[i]).Where(v => v != DBNull.Value).ToList();
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                if (values.Count == 0)
                    (types[i], sizes[i]) = declared.Contains("INT") ? (IntN, (byte)(declared.Contains("BIG") ? 8 : 4))
                        : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") ? (FloatN, (byte)8)
                        : (NVarChar, (byte)0);
                else if (values.All(v => v is long))
                    (types[i], sizes[i]) = (IntN, (byte)(declared.Contains("BIG") || values.Any(v => (long)v > int.MaxValue || (long)v < int.MinValue) ? 8 : 4));
                else if (values.All(v => v is long || v is double))
                    (types[i], sizes[i]) = (FloatN, (byte)8);
                else if (values.All(v => v is byte[]))
                    (types[i], sizes[i]) = (VarBinary, (byte)0);
                else
                    (types[i], sizes[i]) = (NVarChar, (byte)0);

                writer.Write(0u);
                UShort(0x0001);
                Byte(types[i]);
                if (types[i] == IntN || types[i] == FloatN)
                    Byte(sizes[i]);
                else
                    UShort(0xFFFF);
                if (types[i] == NVarChar)
                    Bytes(Collation);
                Bytes(BVarChar(reader.GetName(i)));
            }

            foreach (var row in rows)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                    Value(types[i], sizes[i], row[i]);
            }
        }

        void Value(byte type, byte size, object value)
        {
            if (value == DBNull.Value)
            {
                if (type == IntN || type == FloatN)
                    Byte(0);
                else
                    writer.Write(ulong.MaxValue);
                return;
            }
            if (type == IntN)
            {
                Byte(size);
                if (size == 4)
                    Int((int)(long)value);
                else
                    writer.Write((long)value);
            }
            else if (type == FloatN)
            {
                Byte(8);
                writer.Write(Convert.ToDouble(value));
            }
            else
            {
                byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                writer.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    writer.Write(bytes.Length);
                    Bytes(bytes);
                }
                writer.Write(0);
            }
        }
    }
}
