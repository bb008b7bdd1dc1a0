/*
 * Runs the static DataHelper API against a local TDS server that executes each statement in
 * SQLite, so SQL sent here, like the changes() call in the stored procedure, must also be valid
 * SQLite. The static constructor starts that server before it sets DataHelper.ConnectionString.
 * That setting is shared by every test, which is why the one test that changes it restores it.
 * Tables are made through Setup with plain SqlClient, and results are read back through Scalar.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Cydera.Lab.Entity;
using Cydera.Lab.Misc;
using SqlServerStandIn;
using Xunit;

namespace Cydera.Lab.Tests
{
    // 这些测试共享一个 SQL Server 替身数据库, 同在一个类里依次运行, 各用自己的表
    public class DataHelperTests
    {
        static readonly string Connection = ConfigurationManager.ConnectionStrings["CyderaLab"].ConnectionString;

        static DataHelperTests()
        {
            Server.Start(int.Parse(new SqlConnectionStringBuilder(Connection).DataSource.Split(',')[1]), "SymbolLib.sql");
            DataHelper.ConnectionString = Connection;
        }

        // 建表和存储过程: DataHelper 会把不含 select/insert/update/delete 的语句当作存储过程, 所以用 SqlCommand 直接发送
        static void Setup(string sql)
        {
            using (SqlConnection conn = new SqlConnection(Connection))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        static object Scalar(string sql) => DataHelper.ExecuteScalar(sql);

        [Fact]
        public void ExecuteNonQueryCountsChangedRowsOnEveryConnectionForm()
        {
            Setup("CREATE TABLE Persons (Id int, Name nvarchar(50))");
            string insert = "INSERT INTO Persons (Id, Name) VALUES (@Id, @Name)";
            // Three overloads add one row each: with type and size, with the connection-string
            // name CyderaLab from configuration, and with a value only.
            Assert.Equal(1, DataHelper.ExecuteNonQuery(insert, DataHelper.NewParameter("@Id", DbType.Int32, 1), DataHelper.NewParameter("@Name", DbType.String, 50, "甲")));
            Assert.Equal(1, DataHelper.ExecuteNonQuery("CyderaLab", insert, DataHelper.NewParameter("@Id", 2), DataHelper.NewParameter("@Name", "")));
            Assert.Equal(1, DataHelper.ExecuteNonQuery(insert, DataHelper.NewParameter("@Id", 3), DataHelper.NewParameter("@Name", null)));
            // Rows 2 and 3 both count here, so an empty string and a null value both reach the
            // table as NULL.
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM Persons WHERE Name IS NULL"));
            Assert.Equal(3, DataHelper.ExecuteNonQuery("UPDATE Persons SET Name = @Name WHERE Id > @Id", 30, DataHelper.NewParameter("@Name", "乙"), DataHelper.NewParameter("@Id", 0)));
            Assert.Equal(3, Scalar("SELECT COUNT(*) FROM Persons WHERE Name = '乙'"));
        }

        [Fact]
        public void ExecuteDataSetMapsRowsToSymbolLib()
        {
            string insert = "INSERT INTO SymbolLib (Symbol, CharacteristicCode) VALUES (@Symbol, @Code)";
            DataHelper.ExecuteNonQuery(insert, DataHelper.NewParameter("@Symbol", "甲"), DataHelper.NewParameter("@Code", "C-1"));
            DataHelper.ExecuteNonQuery(insert, DataHelper.NewParameter("@Symbol", "乙"), DataHelper.NewParameter("@Code", ""));

            DataSet ds = new DataSet();
            // SQLite sorts NULL below every value, so DESC puts C-1 (甲) first and the row whose
            // empty code became NULL (乙) last; ToList then gives that NULL as a null string.
            DataHelper.ExecuteDataSet("SELECT Symbol, CharacteristicCode FROM SymbolLib ORDER BY CharacteristicCode DESC", ds, null);
            List<SymbolLib> all = ds.Tables[0].ToList<SymbolLib>();
            Assert.Equal(new[] { "甲", "乙" }, all.Select(s => s.Symbol));
            Assert.Equal("C-1", all[0].CharacteristicCode);
            Assert.Null(all[1].CharacteristicCode);

            // This overload fills a table named Found in the same DataSet, next to the table read
            // into Tables[0] above.
            DataHelper.ExecuteDataSet("SELECT * FROM SymbolLib WHERE Symbol = @Symbol", ds, "Found", new List<SqlParameter> { DataHelper.NewParameter("@Symbol", "甲") });
            Assert.Equal("C-1", Assert.Single(ds.Tables["Found"].ToList<SymbolLib>()).CharacteristicCode);
        }

        [Fact]
        public void ExecuteReaderAndScalarReadStoredValues()
        {
            Setup("CREATE TABLE Goods (Id int, Name nvarchar(20), Price decimal(10,2), Made datetime, Data varbinary(16), Flag bit)");
            DateTime made = new DateTime(2026, 12, 10, 8, 30, 15);
            // The 3-byte array is sent with size 16 and must read back as the same 3 bytes,
            // unpadded, beside the other typed values.
            DataHelper.ExecuteNonQuery("INSERT INTO Goods VALUES (@Id, @Name, @Price, @Made, @Data, @Flag)",
                DataHelper.NewParameter("@Id", DbType.Int32, 7), DataHelper.NewParameter("@Name", DbType.String, 20, "丙"),
                DataHelper.NewParameter("@Price", DbType.Decimal, 12.34m), DataHelper.NewParameter("@Made", DbType.DateTime, made),
                DataHelper.NewParameter("@Data", DbType.Binary, 16, new byte[] { 1, 2, 255 }), DataHelper.NewParameter("@Flag", DbType.Boolean, true));
            DataHelper.ExecuteNonQuery("INSERT INTO Goods (Id, Name) VALUES (8, '丁')");

            using (IDataReader reader = DataHelper.ExecuteReader("SELECT * FROM Goods WHERE Id = @Id", DataHelper.NewParameter("@Id", 7)))
            {
                Assert.True(reader.Read());
                Assert.Equal(new object[] { 7, "丙", 12.34m, made, new byte[] { 1, 2, 255 }, true }, Enumerable.Range(0, 6).Select(reader.GetValue));
                Assert.False(reader.Read());
            }
            using (IDataReader reader = DataHelper.ExecuteReader(CommandBehavior.SingleResult, "SELECT Name, Price FROM Goods ORDER BY Id"))
            {
                // Ordered by Id, the second Read lands on row 8, which was inserted without a
                // Price, so that column is NULL.
                Assert.True(reader.Read() && reader.Read());
                Assert.Equal("丁", reader.GetString(0));
                Assert.True(reader.IsDBNull(1));
            }
            Assert.Equal("丁", DataHelper.ExecuteScalar("SELECT Name FROM Goods WHERE Id = @Id", DataHelper.NewParameter("@Id", 8)));

            // 命令执行失败(参数值不合类型)时连接要关闭: 池里只有一个连接, 之后的查询仍能拿到它
            DataHelper.ConnectionString = Connection + ";Max Pool Size=1;Connect Timeout=2";
            try
            {
                // 七 cannot convert to Int32, so each call below ends in a FormatException.
                SqlParameter bad() => DataHelper.NewParameter("@Id", DbType.Int32, "七");
                Assert.Throws<FormatException>(() => DataHelper.ExecuteReader("SELECT * FROM Goods WHERE Id = @Id", bad()));
                Assert.Throws<FormatException>(() => DataHelper.ExecuteReader(CommandBehavior.SingleResult, "SELECT * FROM Goods WHERE Id = @Id", bad()));
                Assert.Equal("丁", DataHelper.ExecuteScalar("SELECT Name FROM Goods WHERE Id = 8"));
            }
            finally
            {
                // Restored in finally because ConnectionString is static and the other tests share
                // it.
                DataHelper.ConnectionString = Connection;
            }
        }

        [Fact]
        public void ExecuteTransactionKeepsAllOrNothing()
        {
            Setup("CREATE TABLE Stock (Id int, Qty int); INSERT INTO Stock VALUES (1, 10), (2, 20)");
            // Commands are only built here; ExecuteTransaction runs them.
            Func<int, int, SqlCommand> move = (id, n) => DataHelper.CreatCommand("UPDATE Stock SET Qty = Qty + @n WHERE Id = @Id", DataHelper.NewParameter("@n", n), DataHelper.NewParameter("@Id", id));
            string quantities() => string.Join(",", Enumerable.Range(1, 2).Select(id => Scalar($"SELECT Qty FROM Stock WHERE Id = {id}")));

            // Success gives an empty string: 10 - 5 = 5 and 20 + 5 = 25.
            Assert.Equal("", DataHelper.ExecuteTransaction(new[] { move(1, -5), move(2, 5) }));
            Assert.Equal("5,25", quantities());
            // Id 99 matches no row, so the second update changes nothing; that counts as a
            // failure, the first update is undone and quantities stay 5,25.
            Assert.Equal("修改失败", DataHelper.ExecuteTransaction(new[] { move(1, -5), move(99, 5) }));
            Assert.Equal("5,25", quantities());
            // A failing statement gives its error text instead, here SQLite's message carried back
            // as the server error.
            string error = DataHelper.ExecuteTransaction(new[] { move(1, -5), DataHelper.CreatCommand("UPDATE NoSuchTable SET Qty = 0") });
            Assert.Contains("no such table: NoSuchTable", error);
            Assert.Equal("5,25", quantities());
        }

        [Fact]
        public void StoredProcedureRunsAndGivesItsReturnValue()
        {
            Setup("CREATE TABLE Symbols (Symbol nvarchar(50))");
            // The procedure returns 1 when changes() shows the insert added a row, and -1 when the
            // symbol was already there.
            Setup("CREATE PROCEDURE AddSymbol @Symbol nvarchar(50) AS INSERT INTO Symbols (Symbol) SELECT @Symbol WHERE NOT EXISTS (SELECT 1 FROM Symbols WHERE Symbol = @Symbol); RETURN CASE WHEN changes() = 1 THEN 1 ELSE -1 END");

            SqlParameter result = DataHelper.NewReturnParameter();
            Assert.Equal(1, DataHelper.ExecuteNonQuery("AddSymbol", DataHelper.NewParameter("@Symbol", "戊"), result));
            Assert.Equal(ReturnValue.Succeed, (ReturnValue)result.Value);
            result = DataHelper.NewReturnParameter();
            // The second call inserts nothing, so 0 rows are reported, the return value is -1, and
            // the table keeps a single 戊.
            Assert.Equal(0, DataHelper.ExecuteNonQuery("AddSymbol", DataHelper.NewParameter("@Symbol", "戊"), result));
            Assert.Equal(ReturnValue.Repeat, (ReturnValue)result.Value);
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Symbols"));

            // An unknown procedure surfaces as a SqlException whose message names it.
            SqlException missing = Assert.Throws<SqlException>(() => DataHelper.ExecuteNonQuery("NoSuchProcedure"));
            Assert.Contains("NoSuchProcedure", missing.Message);
        }
    }
}
