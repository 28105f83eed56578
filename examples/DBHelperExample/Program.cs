/*
 * Console program that calls each DBHelper method once against one database. It recreates the
 * Yedek table and inserts three rows with parameterized commands. It then reads the rows back
 * through CreateDataTable2, ExecuteScalar, CreateDataSet and CreateSqlDataReader. Last, it runs a
 * two-statement batch that fails and prints the row count again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using BackUp.App.DBHelper;

// DBHelper's jobs against a SQL Server (here the stand-in of stubs/SqlServer).
// Usage: mono DBHelperExample.exe [connection string]
class Program
{
    static void Main(string[] args)
    {
        var connection = new ConnectionString
        {
            Connection = args.Length > 0 ? args[0] : "Data Source=127.0.0.1,14330;Initial Catalog=example;User Id=sa;Password=example"
        };
        var db = new DBHelper(connection);

        db.ExecuteNonQuery("DROP TABLE IF EXISTS Yedek; CREATE TABLE Yedek (ID INT, Ad NVARCHAR(50), Boyut FLOAT)");
        string[] names = { "muhasebe", "stok", "personel" };
        for (int i = 0; i < names.Length; i++)
        {
            var insert = new SqlCommand("INSERT INTO Yedek (ID, Ad, Boyut) VALUES (@id, @ad, @boyut)");
            insert.Parameters.AddWithValue("@id", i + 1);
            insert.Parameters.AddWithValue("@ad", names[i]);
            insert.Parameters.AddWithValue("@boyut", (i + 1) * 1.5);
            db.ExecuteNonQuery(insert);
        }

        var select = new SqlCommand("SELECT Ad, Boyut FROM Yedek WHERE Boyut > @enAz ORDER BY ID");
        // Boyut is 1.5, 3.0 and 4.5 for IDs 1 to 3, so with the limit 1.0 all three rows pass.
        select.Parameters.AddWithValue("@enAz", 1.0);
        foreach (DataRow row in db.CreateDataTable2(select).Rows)
            Console.WriteLine("CreateDataTable2: " + row["ROWNUM"] + ". " + row["Ad"] + " " + row["Boyut"]);

        Console.WriteLine("ExecuteScalar: " + db.ExecuteScalar("SELECT COUNT(*) FROM Yedek"));

        // Two SELECTs in one string give two tables; Tables[1] holds the single SUM row, 1.5 + 3.0
        // + 4.5 = 9.0.
        DataSet set = db.CreateDataSet("SELECT Ad FROM Yedek; SELECT SUM(Boyut) AS Toplam FROM Yedek");
        Console.WriteLine("CreateDataSet: " + set.Tables.Count + " tablo, toplam " + set.Tables[1].Rows[0]["Toplam"]);

        using (SqlDataReader reader = db.CreateSqlDataReader("SELECT ID, Ad FROM Yedek ORDER BY ID"))
            while (reader.Read())
                Console.WriteLine("CreateSqlDataReader: " + reader.GetInt32(0) + " " + reader.GetString(1));

        try
        {
            // The first INSERT copies the rows as IDs 4 to 6 without Boyut. The second names
            // Olmayan, a table this program never creates, so the batch throws.
            db.ExecuteNonQuery("INSERT INTO Yedek (ID, Ad) SELECT ID + 3, Ad FROM Yedek; INSERT INTO Olmayan SELECT * FROM Yedek");
        }
        catch (Exception ex)
        {
            Console.WriteLine("ExecuteNonQuery hata verdi: " + ex.Message);
        }
        // Prints 3 if the copied rows were undone along with the failure, or 6 if they were kept.
        Console.WriteLine("Geri alındı, kayıt sayısı: " + db.ExecuteScalar("SELECT COUNT(*) FROM Yedek"));
    }
}
