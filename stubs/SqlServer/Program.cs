// Stand-in for SQL Server, which can't be had here. It speaks enough of the TDS protocol, as the
// published protocol description gives it, for System.Data.SqlClient: PRELOGIN (no encryption),
// LOGIN7, SQL batches, sp_executesql calls, the transaction manager requests of BeginTransaction,
// Commit and Rollback, and attention. Each batch runs in SQLite (Microsoft.Data.Sqlite), one file a
// database name in the data folder; rows go back as TDS int, bigint, float, nvarchar, varbinary and
// NULL, and a failing statement as a TDS error with SQLite's message.
// Usage: SqlServer [port] [data folder]
using System.Net;
using System.Net.Sockets;

int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
string data = Path.GetFullPath(args.Length > 1 ? args[1] : "sql-data");
Directory.CreateDirectory(data);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SqlServer stand-in on 127.0.0.1:" + port + ", data in " + data);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new SqlServer.TdsSession(client, data).Run()) { IsBackground = true }.Start();
}
