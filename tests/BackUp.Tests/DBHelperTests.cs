using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BackUp.App.DBHelper;
using Xunit;

namespace BackUp.Tests
{
    public class DBHelperTests
    {
        private const string ConnectionText = "Data Source=127.0.0.1,14330;Initial Catalog=dbhelper;User Id=sa;Password=test";
        private static DBHelper Db() => new DBHelper(new ConnectionString { Connection = ConnectionText });

        [Fact]
        public void AFailingStatementRollsItsTransactionBack()
        {
            Db().ExecuteNonQuery("DROP TABLE IF EXISTS Kayit; CREATE TABLE Kayit (ID INT)");
            // The first INSERT succeeds before the second one fails. The row count of 0 asserted
            // below holds only if the whole batch is rolled back. The failure is expected as a
            // plain Exception that carries the server's message.
            var error = Assert.Throws<Exception>(() => Db().ExecuteNonQuery("INSERT INTO Kayit SELECT COUNT(*) FROM Kayit; INSERT INTO Olmayan SELECT * FROM Kayit"));
            Assert.Contains("no such table: Olmayan", error.Message);

            var insert = new SqlCommand("INSERT INTO Kayit VALUES (@id); INSERT INTO Olmayan VALUES (@id)");
            insert.Parameters.AddWithValue("@id", 2);
            Assert.Throws<Exception>(() => Db().ExecuteNonQuery(insert));
            // ExecuteScalar returns text, so the count is compared as the string "0". A count of 1
            // would mean one batch's first insert stuck, and 2 would mean both did.
            Assert.Equal("0", Db().ExecuteScalar("SELECT COUNT(*) FROM Kayit"));
        }

        [Fact]
        public void ExecuteScalarGivesAnEmptyStringForNull()
        {
            Assert.Equal("", Db().ExecuteScalar("SELECT NULL"));
            Assert.Equal("", Db().ExecuteScalar(new SqlCommand("SELECT NULL")));
        }

        [Fact]
        public void CreateDataTable2NumbersRowsFromOne()
        {
            Db().ExecuteNonQuery("DROP TABLE IF EXISTS Veritabani; CREATE TABLE Veritabani (Ad NVARCHAR(50))");
            foreach (string name in new[] { "muhasebe", "stok", "personel" })
            {
                var insert = new SqlCommand("INSERT INTO Veritabani (Ad) VALUES (@ad)");
                insert.Parameters.AddWithValue("@ad", name);
                Db().ExecuteNonQuery(insert);
            }

            DataTable table = Db().CreateDataTable2(new SqlCommand("SELECT Ad FROM Veritabani"));
            // ROWNUM is an added int column. The assert expects it to be 1, 2, 3, with the rows in
            // the order the names were inserted, so row 1 holds the second name.
            Assert.Equal(new[] { 1, 2, 3 }, table.Rows.Cast<DataRow>().Select(r => (int)r["ROWNUM"]));
            Assert.Equal("stok", table.Rows[1]["Ad"]);
        }

        [Fact]
        public void CreateDataSetGivesATableForEachResultSet()
        {
            DataSet set = Db().CreateDataSet("SELECT 1 AS Bir; SELECT 'iki' AS Ad, 2.5 AS Boyut");
            Assert.Equal(2, set.Tables.Count);
            Assert.Equal(1, set.Tables[0].Rows[0]["Bir"]);
            Assert.Equal(2.5, set.Tables[1].Rows[0]["Boyut"]);
        }

        [Fact]
        public void CreateSqlDataReaderOfACommandGivesEveryRow()
        {
            // The command brings its own connection, already open, for CreateSqlDataReader to use.
            var connection = new SqlConnection(ConnectionText);
            connection.Open();
            var names = new System.Collections.Generic.List<string>();
            using (SqlDataReader reader = Db().CreateSqlDataReader(new SqlCommand("SELECT 'muhasebe' UNION ALL SELECT 'stok'", connection)))
                while (reader.Read())
                    names.Add(reader.GetString(0));
            Assert.Equal(new[] { "muhasebe", "stok" }, names);
        }

        [Fact]
        public void CloseCnnBeforeOpenCnnThrows()
        {
            // CloseCnn on a helper that never opened a connection is expected to throw
            // NullReferenceException rather than return quietly.
            Assert.Throws<NullReferenceException>(() => Db().CloseCnn());
        }

        [Fact]
        public void SystemDbTypeMapsNumbersAndText()
        {
            // Expected mapping: -1 gives Delete and the text "1" gives Active. The text "evet" and
            // the number 7 both give Passive.
            Assert.Equal(SystemDbType.DbType.Delete, SystemDbType.GetType(-1));
            Assert.Equal(SystemDbType.DbType.Active, SystemDbType.GetType("1"));
            Assert.Equal(SystemDbType.DbType.Passive, SystemDbType.GetType("evet"));
            Assert.Equal(SystemDbType.DbType.Passive, SystemDbType.GetType(7));
        }

        [Fact]
        public void SecureInputRemovesQuotes()
        {
            // Only single quotes are removed. The semicolon and the SQL words pass through
            // unchanged.
            Assert.Equal("OBrien; DROP TABLE x", Tools.SecureInput("O'Brien'; DROP TABLE x"));
        }
    }
}
