// Part of the SQL Server stand-in (see Program.cs): SQL Server can't be had here.
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>One client connection: reads TDS messages and answers each one.</summary>
    public class TdsSession
    {
        const byte SqlBatch = 1, Rpc = 3, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        const ushort CmdSelect = 0xC1, CmdInsert = 0xC3;
        const int PacketSize = 4096;

        readonly TcpClient client;
        readonly string dataFolder;
        readonly NetworkStream stream;
        SqliteConnection database;
        long transaction;
        byte packetId;

        public TdsSession(TcpClient client, string dataFolder)
        {
            this.client = client;
            this.dataFolder = dataFolder;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, payload) = ReadMessage();
                    var answer = new TokenWriter();
                    switch (type)
                    {
                        case PreLogin: AnswerPreLogin(answer); break;
                        case Login7: Login(payload, answer); break;
                        case SqlBatch: RunBatch(payload, answer); break;
                        case Rpc: RunRpc(payload, answer); break;
                        case TransactionManager: RunTransaction(payload, answer); break;
                        case Attention: answer.Done(0xFD, DoneAttention, 0, 0); break;
                        default: answer.Error("Desteklenmeyen TDS paketi: " + type); answer.Done(0xFD, DoneError, 0, 0); break;
                    }
                    Send(answer.ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
            finally
            {
                database?.Dispose();
                client.Dispose();
            }
        }

        (byte Type, byte[] Payload) ReadMessage()
        {
            var payload = new MemoryStream();
            byte type, status;
            do
            {
                byte[] header = ReadExactly(8);
                type = header[0];
                status = header[1];
                int length = (header[2] << 8) | header[3];
                payload.Write(ReadExactly(length - 8));
            }
            while ((status & 0x01) == 0);
            return (type, payload.ToArray());
        }

        byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        void Send(byte[] message)
        {
            int offset = 0;
            do
            {
                int chunk = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + chunk == message.Length;
                int length = chunk + 8;
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
                stream.Write(message, offset, chunk);
                offset += chunk;
            }
            while (offset < message.Length);
            stream.Flush();
        }

        void AnswerPreLogin(TokenWriter answer)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off); offsets from the start of the message.
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 4 };
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                answer.Byte(tokens[i]);
                answer.BigEndian((ushort)offset);
                answer.BigEndian((ushort)values[i].Length);
                offset += values[i].Length;
            }
            answer.Byte(0xFF);
            foreach (var value in values)
                answer.Bytes(value);
        }

        void Login(byte[] login, TokenWriter answer)
        {
            // Only the database name is read from LOGIN7. User name and password are never
            // checked, unlike SQL Server. A database that does not exist is created as a new
            // SQLite file instead of being refused.
            int offset = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
            string name = length == 0 ? "master" : Encoding.Unicode.GetString(login, offset, length * 2);
            database = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, Path.GetFileName(name) + ".db"));
            database.Open();

            answer.EnvChange(1, TokenWriter.BVarChar(name), TokenWriter.BVarChar("master"));
            answer.EnvChange(4, TokenWriter.BVarChar(PacketSize.ToString()), TokenWriter.BVarChar(PacketSize.ToString()));
            answer.EnvChange(7, TokenWriter.BVarByte(TokenWriter.Collation), TokenWriter.BVarByte(new byte[0]));
            byte[] program = TokenWriter.BVarChar("SqlServer stand-in");
            answer.Byte(0xAD);
            answer.UShort((ushort)(1 + 4 + program.Length + 4));
            answer.Byte(1);
            answer.Bytes(new byte[] { 0x74, 0, 0, 0x04 });
            answer.Bytes(program);
            answer.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            answer.Done(0xFD, 0, 0, 0);
        }

        static int SkipHeaders(byte[] payload) => BitConverter.ToInt32(payload, 0);

        void RunBatch(byte[] payload, TokenWriter answer)
        {
            int start = SkipHeaders(payload);
            Execute(Encoding.Unicode.GetString(payload, start, payload.Length - start), new List<SqliteParameter>(), answer, false);
        }

        void RunRpc(byte[] payload, TokenWriter answer)
        {
            var reader = new TdsReader(payload, SkipHeaders(payload));
            ushort nameLength = reader.UShort();
            string procedure = nameLength == 0xFFFF ? "#" + reader.UShort() : reader.Unicode(nameLength);
            reader.UShort();
            // Any other stored procedure, such as sp_prepare or a user procedure, gets this error,
            // whereas SQL Server would run it.
            if (procedure != "#10" && !procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                answer.Error("Yalnızca sp_executesql destekleniyor: " + procedure);
                answer.Done(0xFE, DoneError, 0, 0);
                return;
            }
            string sql = null;
            var parameters = new List<SqliteParameter>();
            for (int index = 0; reader.More && !reader.AtBatchEnd; index++)
            {
                var (name, value) = reader.Parameter();
                if (index == 0)
                    sql = (string)value;
                else if (index > 1)
                    parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
            }
            Execute(sql, parameters, answer, true);
        }

        void RunTransaction(byte[] payload, TokenWriter answer)
        {
            var reader = new TdsReader(payload, SkipHeaders(payload));
            ushort request = reader.UShort();
            byte[] none = TokenWriter.BVarByte(new byte[0]);
            try
            {
                if (request == 5)
                {
                    Run("BEGIN");
                    transaction++;
                    answer.EnvChange(8, TokenWriter.BVarByte(BitConverter.GetBytes(transaction)), none);
                }
                else if (request == 7 || request == 8)
                {
                    try
                    {
                        Run(request == 7 ? "COMMIT" : "ROLLBACK");
                    }
                    catch (SqliteException) when (request == 8)
                    {
                        // SQLite has already ended a transaction that a failing statement broke off.
                    }
                    answer.EnvChange((byte)(request == 7 ? 9 : 10), none, TokenWriter.BVarByte(BitConverter.GetBytes(transaction)));
                }
                else
                {
                    throw new NotSupportedException("Desteklenmeyen işlem isteği: " + request);
                }
                answer.Done(0xFD, 0, 0, 0);
            }
            catch (Exception ex)
            {
                answer.Error(ex.Message);
                answer.Done(0xFD, DoneError, 0, 0);
            }
        }

        void Run(string sql)
        {
            using var command = database.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        void Execute(string sql, List<SqliteParameter> parameters, TokenWriter answer, bool procedure)
        {
            byte inner = procedure ? (byte)0xFF : (byte)0xFD;
            byte final = procedure ? (byte)0xFE : (byte)0xFD;
            try
            {
                using var command = database.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddRange(parameters);
                int affected;
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        answer.ResultSet(reader, rows);
                        answer.Done(inner, DoneMore | DoneCount, CmdSelect, rows.Count);
                    }
                    while (reader.NextResult());
                    affected = reader.RecordsAffected;
                }
                if (procedure)
                {
                    answer.Byte(0x79);
                    answer.Int(0);
                }
                // The closing DONE always names the command INSERT and carries one count for the
                // whole batch, summed by SQLite over every statement. SQL Server reports each
                // statement with its own command and count.
                answer.Done(final, affected >= 0 ? DoneCount : (ushort)0, CmdInsert, Math.Max(affected, 0));
            }
            catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException || ex is FormatException)
            {
                answer.Error(ex.Message);
                answer.Done(final, DoneError, 0, 0);
            }
        }
    }
}
